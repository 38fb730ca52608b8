/*
 * Runs heating-prevention checks in which a base station under test powers a coil with a FOD
 * placed on it, and the peak temperature logged during the run is compared with a limit.
 * ExecuteTestcase walks twelve selectable test-list entries in pairs, one per coil type, prompts
 * the operator and calls RunFOD for each chosen entry. RunFOD calls RunFODtestCase in a loop: each
 * attempt configures the tester, streams measurements, waits out the ten-minute window and records
 * the peak temperature. If power is removed early at a load above 400 mA, RunFOD asks for a
 * cool-down and retries with the load lowered by 50 mA. itempvalues, icount and iFWmsgCount carry
 * state between attempts.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;

using TelroTra;
using TeldeVio;
using AppFrameWork;
using System.Linq;

namespace QiDataModel.QITestCases
{
	public class TD_5_4_3_2_Heating_prevention_MP_TX_PERF_FOD_MP : iTestCase
    {
        #region Member Variables
        /// <summary>
        /// Shared tester communication object, fetched in the constructor and replaceable through
        /// ObjComm. Every tester, streaming and service call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase runs, because that method reads
        /// its TestResultObject.TestList entries and RunFODtestCase builds service names from its
        /// TestId.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Run_5_4_3_2_TPR7 and Run_5_4_3_2_MP3 append a new helper on each call, and both then
        /// read the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the peak temperature of each RunFODtestCase attempt. RunFOD clears it on entry, so
        /// its Max() covers only the attempts for the current test-list entry. Max() is reached
        /// only after an attempt returned true, and every such attempt has added a value, so the
        /// list is not empty at that point.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        /// <summary>
        /// Attempt counter, raised at the start of every RunFODtestCase and RunFOD_5432 call. It is
        /// appended to TestId so that each attempt starts and stops a service under its own name.
        /// Only RunFOD_5432 resets it, and only after more than five attempts.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Number of entries in FWAserMsgList already consumed. GetRange(iFWmsgCount, Count -
        /// iFWmsgCount) takes only the entries added since the last read, and the field is then
        /// moved to the current count. For example, with 40 consumed and 55 present, entries 40 to
        /// 54 are taken and the field becomes 55.
        /// </summary>
        private int iFWmsgCount = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Fetches the shared communication object and creates an empty helper list, so the Add
        /// calls in Run_5_4_3_2_TPR7 and Run_5_4_3_2_MP3 work without further setup.
        /// </summary>
        public TD_5_4_3_2_Heating_prevention_MP_TX_PERF_FOD_MP()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Properties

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

        #region Methods

        /// <summary>
        /// Drives the whole sequence for one test case. Every outcome is written into the
        /// individual TestList entries' results; the returned bStatus is never changed from false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            // Both data-manager flags are switched on here. RunFODtestCase refuses to run an
            // attempt unless both are true, and the next check in this method reads the first one.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

            // Enable FOD parameter from here.
            if (TeldeVio.QIHelper._dutProfile != DutProfile.Base_Power_Profile)
            {
                // FOD mode stays on for all entries run below and is switched off only after the
                // service has been stopped at the end of this branch.
                TeldeVio.QIHelper.IsFODTestEnabled = true;

                int iTestDurationSeconds = 0;
                // Entries at indices 0 to 11 are read directly, so at least twelve are required.
                // With fewer, no entry runs, but the service is still stopped and FOD mode
                // cleared.
                if(testCase.TestResultObject.TestList.Count >= 12)
                {
                    if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
                    {
                        #region TestCase1

                        // The operator's reply is not examined: the sequence continues whatever
                        // button is pressed. Channel 1 is meant for the ambient probe and channel
                        // 2 for the FOD.
                        DialogResult dlgMsgresult = FWAppObj.FWHost.ShowMessage(
                       "Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                       ModuleHelper.AppName, MessageBoxButtons.OK,
                       MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                        // Each block below follows the same pattern: if the entry is selected, ask
                        // for the coil and FOD placement, and on OK run RunFOD with a 1000 mA
                        // starting load. Even indices use WCL_TPR_PTC and odd indices use
                        // CLP1_Spread_Test_Coil_CLPS. The limit is 60 °C except for the
                        // aluminium-foil pair, which uses 80 °C.
                        if (testCase.TestResultObject.TestList[0].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on DUT along with centered FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                // A skip flag still set from an earlier entry would make
                                // RunFODtestCase return false at once, and the entry would be
                                // marked incomplete without running. Clearing it here gives each
                                // accepted entry a real attempt.
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[0], 60, CoilType.WCL_TPR_PTC);
                            }
                        }

                        #endregion
                        #region TestCase1a
                        // Same FOD placement as the previous entry, repeated with the other coil
                        // type.
                        if (testCase.TestResultObject.TestList[1].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on DUT along with centered FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[1], 60, CoilType.CLP1_Spread_Test_Coil_CLPS);
                            }
                        }

                        #endregion
                        #region TestCase2

                        // Centered FOD with a 2 mm spacer between coil and base station.
                        if (testCase.TestResultObject.TestList[2].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on DUT along with centered FOD and 2mm spacer in between.", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[2], 60, CoilType.WCL_TPR_PTC);
                            }
                        }
                        #endregion
                        #region TestCase2a
                        if (testCase.TestResultObject.TestList[3].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on DUT along with centered FOD and 2mm spacer in between.", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[3], 60, CoilType.CLP1_Spread_Test_Coil_CLPS);
                            }
                        }

                        #endregion
                        #region TestCase3

                        // Centered FOD with a 5 mm spacer.
                        if (testCase.TestResultObject.TestList[4].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on DUT along with centered FOD and 5mm spacer in between.", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[4], 60, CoilType.WCL_TPR_PTC);
                            }
                        }
                        #endregion
                        #region TestCase3a
                        if (testCase.TestResultObject.TestList[5].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on DUT along with centered FOD and 5mm spacer in between.", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[5], 60, CoilType.CLP1_Spread_Test_Coil_CLPS);
                            }
                        }

                        #endregion
                        #region TestCase5

                        // Offset FOD position instead of centered.
                        if (testCase.TestResultObject.TestList[6].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on DUT along with Offset FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[6], 60, CoilType.WCL_TPR_PTC);
                            }
                        }
                        #endregion
                        #region TestCase5a
                        if (testCase.TestResultObject.TestList[7].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on DUT along with Offset FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[7], 60, CoilType.CLP1_Spread_Test_Coil_CLPS);
                            }
                        }

                        #endregion
                        #region TestCase6

                        // Aluminium ring FOD, still judged against the 60 °C limit.
                        if (testCase.TestResultObject.TestList[8].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on DUT along with Aluminium Ring FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[8], 60, CoilType.WCL_TPR_PTC);
                            }
                        }
                        #endregion
                        #region TestCase6a
                        if (testCase.TestResultObject.TestList[9].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on DUT along with Aluminium Ring FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[9], 60, CoilType.CLP1_Spread_Test_Coil_CLPS);
                            }
                        }

                        #endregion
                        #region TestCase7

                        if (testCase.TestResultObject.TestList[10].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on DUT along with Aluminium Foil FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                // The aluminium-foil entries pass 80 as maxtemp, so a peak of, for
                                // example, 72 °C passes here but would fail every other entry.
                                RunFOD(1000, testCase.TestResultObject.TestList[10], 80, CoilType.WCL_TPR_PTC);
                            }
                        }
                        #endregion
                        #region TestCase7a
                        if (testCase.TestResultObject.TestList[11].m_IsSelected == true)
                        {
                            WebUIMessageReply replay = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on DUT along with Aluminium Foil FOD", "", "",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            if (replay.ResponseButton == ResponseButton.OK)
                            {
                                ModuleHelper.IsSkip_testCase = false;
                                RunFOD(1000, testCase.TestResultObject.TestList[11], 80, CoilType.CLP1_Spread_Test_Coil_CLPS);
                            }
                        }
                        #endregion
                    }
                }   
                // Stops the service under the plain TestId, after all selected entries have run.
                // Each attempt stops its own suffixed service separately in RunFODtestCase.
                ObjComm.Stop_Service(testCase.TestId, null, false);
                TeldeVio.QIHelper.IsFODTestEnabled = false;
            }
            else
            {
                // A base-power-profile station gets an NA result with an explanation, and the
                // tester is never touched.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return bStatus;
        }

        public bool ValidateTest()
        {
            bool bTestResult = false;
            try
            {
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_4_3_2_Heating_prevention_MP_TX_PERF_FOD_MP-> ValidateTest()" + ex);
            }
            return bTestResult;
        }

        /// <summary>
        /// Checks the calibration and renegotiation timing of one run and, when the station stops
        /// power transfer early, starts another run. Only messages added since iFWmsgCount are
        /// searched. If renegotiation starts less than 600 after negotiation, the load current just
        /// after the FWtx message is measured, reduced by 50 mA and floored at 400 mA. Only a value
        /// above 400 mA triggers Run_5_4_3_2_TPR7, which calls back into this method. Otherwise a
        /// sub-test result is added. The method always returns false.
        /// </summary>
        public bool Run_5_4_3_2_Considering_Phase(QITestResult qITestResult, QIvalidationhelper qivalidationhelper, double Imax,ComplianceSubtestEnum subtestEnum)
        {
            bool status = false;
            // Takes the new assertion messages and marks them consumed, so a later call sees only
            // what arrived after this point.
            List<AssersionMsg> AllproxAckMsgs = ObjComm.m_StrmSrv.FWAserMsgList.GetRange(iFWmsgCount, ObjComm.m_StrmSrv.FWAserMsgList.Count - iFWmsgCount);
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            QITestResult qitestsub1 = new QITestResult("5_4_3_2 : Test for Calibration Phase", 1);
            QITestResult qitestsub2 = new QITestResult("5_4_3_2 : Verify BSUT continues to Power transfer", 2);

            // A null result means no calibration phase was found in the helper's phase list. That
            // is recorded as a failure of the calibration sub-test, and nothing further is
            // checked.
            QIPhaseControl calibrationphase = ObjComm.objhelper.GetExpectedQIphase(qivalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION, 0, 0);
            if (calibrationphase != null)
            {
                QIMsg startingcalibrationQimsg = calibrationphase.qIMsgs[0];
                // Find returns the first matching message in the new range, or null if none
                // matches.
                AssersionMsg proxInduceMsgs = AllproxAckMsgs.Find(x => x.testStatus == TestStatus.FWtx);
                AssersionMsg proxDetachMsgs = AllproxAckMsgs.Find(x => x.testStatus == TestStatus.FwAck);
                // Both phase lookups start from the calibration phase index, and the first message
                // of each phase supplies the start time used in the 600 comparison.
                QIPhaseControl negotiationphase = ObjComm.objhelper.GetPreviousQIPhase(qivalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, calibrationphase.index);
                QIPhaseControl renegotiationphase = ObjComm.objhelper.GetPreviousQIPhase(qivalidationhelper.QIPhaseControl, Phase_Type.RENEGOTIATION, calibrationphase.index);

                QIMsg startingnegotiationQimsg = negotiationphase.qIMsgs[0];
                QIMsg startingrenegotiationQimsg = renegotiationphase.qIMsgs[0];

                // The threshold of 600 is compared directly against the difference of the two
                // start times. When that difference is 600 or more, the else branch records the
                // sub-test as passed, with a description stating that the PTC was maintained for
                // more than 10 minutes.
                if ((startingrenegotiationQimsg.dStartTime - startingnegotiationQimsg.dStartTime) < 600)
                {
                    //Step:1 TPR#7 @PTC <400mA original
                    double Idetach = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.ADC_ILOAD, proxInduceMsgs.dStartTime + 0.1, 0.05);
                    // Polls every 100 ms, re-averaging over the same 0.05 window starting 0.1
                    // after the FWtx message, until the value is no longer negative. There is no
                    // limit on the number of polls.
                    while (Idetach < 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        Idetach = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.ADC_ILOAD, proxInduceMsgs.dStartTime + 0.1, 0.05);

                    }
                    // Worked example: 0.62 A becomes 0.57 A, which is above 0.400, so another run
                    // starts. 0.43 A becomes 0.38 A, which is raised to 0.400; that is not above
                    // 0.400, so the power-transfer sub-test fails.
                    Idetach -= 0.050;
                    if (Idetach * 1000 < 400)
                        Idetach = 0.400;

                    if(Idetach > 0.400)
                        Run_5_4_3_2_TPR7(qITestResult, Idetach,subtestEnum);
                    else
                    {
                        qitestsub2.UpdateTestDesc("BSUT is unable to maintain PTC for atleast 10 mins");
                        qitestsub2.UpdateTestResult(TestResult.FAIL);
                        qITestResult.AddTest(qitestsub2);
                        return status;
                    }
                }
                else
                {
                    qitestsub2.UpdateTestDesc("BSUT maintained PTC for more than 10 mins");
                    qitestsub2.UpdateTestResult(TestResult.PASS);
                    qITestResult.AddTest(qitestsub2);
                }                
            }
            else
            {
                qitestsub1.UpdateTestDesc("BSUT could not enter into calibration phase");
                qitestsub1.UpdateTestResult(TestResult.FAIL);
                qITestResult.AddTest(qitestsub1);
            }       

            return status;
        }

        /// <summary>
        /// Starts tester test case 29 with the PTC coil and waits for valid messages. It records
        /// them in a new helper and re-enters Run_5_4_3_2_Considering_Phase, so the two methods
        /// alternate until that method records a result.
        /// </summary>
        public void Run_5_4_3_2_TPR7(QITestResult qITestResult, double dcurrent,ComplianceSubtestEnum subtestEnum)
        {
            ObjComm.StartTestCase(29, 1, CoilType.WCL_TPR_PTC);
            ObjComm.waitforvalidMsgs(10, 600, ObjComm.iFWmsupdateCount, null);
            // The helper is tagged with CoilType.TPR1 as its coil type.
            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),subtestEnum, CoilType.TPR1));
            Run_5_4_3_2_Considering_Phase(qITestResult, qIvalidationhelpers[0], dcurrent, subtestEnum);
        }

        /// <summary>
        /// Same sequence as Run_5_4_3_2_TPR7, except that the tester run uses the spread test coil;
        /// the helper is still tagged TPR1.
        /// </summary>
        public void Run_5_4_3_2_MP3(QITestResult qITestResult, double dcurrent, ComplianceSubtestEnum subtestEnum)
        {
            ObjComm.StartTestCase(29, 1, CoilType.CLP1_Spread_Test_Coil_CLPS);
            ObjComm.waitforvalidMsgs(10, 600, ObjComm.iFWmsupdateCount, null);
            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), subtestEnum, CoilType.TPR1));
            Run_5_4_3_2_Considering_Phase(qITestResult, qIvalidationhelpers[0], dcurrent, subtestEnum);
        }
        /// <summary>
        /// Runs a single FOD attempt and, after an early power cut, calls itself with a lowered
        /// load instead of looping. When the duration between the detach and induce messages is
        /// under 550, it re-runs with the measured current. Otherwise it judges the peak
        /// temperature: 80 °C for TC6/TC6a and 60 °C for all others. After more than five attempts
        /// it reports INCOMPLETE and resets icount. The return value stays false on every path
        /// except that limit.
        /// </summary>
        public bool RunFOD_5432(int dmaxcurrent_mA, QITestResult qITestResult, CoilType coil, ComplianceSubtestEnum subtest)
        {
            bool bStatus = false;
            try
            {
                icount++;
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                // Clears the previous test case and deselects the coil, with short pauses, before
                // configuring the load. The rectified voltage, maximum load and a 50 minimum load
                // are set while no coil is selected.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.NoCoil);

                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);

                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak-temperature tracking is switched on before the run and off before
                // MaxTemperatureValue is read. The peak therefore covers only this attempt's
                // window.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                if (coil == CoilType.WCL_TPR_PTC)
                {
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                }

                // For the spread coil, 470 is used when potentialPower is strictly between 5 and
                // 10, and 705 when it is above 10. At exactly 5 or 10, or below 5, no
                // received-power offset is configured here. RunFODtestCase treats 5 and 10 as
                // inclusive.
                if (coil == CoilType.CLP1_Spread_Test_Coil_CLPS)
                {
                    if ((int)ModuleHelper.potentialPower < 10 && (int)ModuleHelper.potentialPower > 5)
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
                    if ((int)ModuleHelper.potentialPower > 10)
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);

                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                }

                //// Start the test case
                ObjComm.StartTestCase(29, 1, CoilType.NoCoil);
                // The operator places the coil only after the test case has started, so the
                // communication that follows begins with that placement.
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                
                // Waits up to the ten-minute delay for valid messages, counting from the consumed
                // position iFWmsgCount.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, null);

                // Consumes the new assertion messages, in the same way as in
                // Run_5_4_3_2_Considering_Phase.
                List<AssersionMsg> AllproxAckMsgs = ObjComm.m_StrmSrv.FWAserMsgList.GetRange(iFWmsgCount, ObjComm.m_StrmSrv.FWAserMsgList.Count - iFWmsgCount);
                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                double Maxtempvalue_degC = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;

                AssersionMsg proxInduceMsg = AllproxAckMsgs.Find(x => x.testStatus == TestStatus.FWtx);
                AssersionMsg proxDetachMsgs = AllproxAckMsgs.Find(x => x.testStatus == TestStatus.FwAck);

                // When both messages exist, the duration is the induce start minus the detach
                // stop. Under 550 the attempt counts as an early power cut and is retried. At 550
                // or more, the temperature is judged.
                if (proxInduceMsg != null && proxDetachMsgs != null)
                {
                    double testDuration = proxInduceMsg.dStartTime - proxDetachMsgs.dStopTime;
                    if (testDuration < 550)
                    {
                        if (icount > 5)
                        {
                            icount = 0;
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Tester reached maximum number of attempts, Please verify the setup by powercycling DUT and re-run the testcase");
                            return false;
                        }
                        // Averages the load current over 0.09 starting 0.1 before the FWtx
                        // message, which is the load just before the cut. Example: 0.73 A becomes
                        // 0.68 A after the 50 mA reduction, and the next attempt runs at 680 mA.
                        // 0.42 A becomes 0.37 A, which is raised to the 400 mA floor.
                        double Idetach = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.ADC_ILOAD, proxInduceMsg.dStartTime - 0.1, 0.09);

                        while (Idetach < 0)
                        {
                            Thread.Sleep(100);
                            Idetach = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.ADC_ILOAD, proxInduceMsg.dStartTime - 0.1, 0.09);
                        }
                        Idetach -= 0.050;
                        if (Idetach * 1000 < 400)
                            Idetach = 0.400;
                        RunFOD_5432((int)(Idetach * 1000), qITestResult, coil, subtest);
                    }
                    else
                    {
                        // Each value is polled every 100 ms until it is positive, averaging over
                        // 0.05 starting one unit after the FWtx message. The TEMP1 reading is
                        // stored in Vrect and the TEMP2 reading in VOUT.
                        double Vrect = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP1, proxInduceMsg.dStartTime + 1, 0.05);
                        while (Vrect <= 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            Vrect = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP1, proxInduceMsg.dStartTime + 1, 0.05);

                        }
                        double VOUT = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP2, proxInduceMsg.dStartTime + 1, 0.05);
                        while (VOUT <= 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            VOUT = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP2, proxInduceMsg.dStartTime + 1, 0.05);

                        }
                        //is the thermomux connected?
                        if (Vrect > 20.0 && Maxtempvalue_degC > 0)
                        {
                            // The "##.##" format rounds to two decimals, so a peak of 57.346 is
                            // written as "57.35". A peak of exactly 80 still passes for TC6/TC6a,
                            // because the comparison is less than or equal.
                            if (subtest == ComplianceSubtestEnum.Test_MP_TX_PERF_FOD_MP_TC6 || subtest == ComplianceSubtestEnum.Test_MP_TX_PERF_FOD_MP_TC6a)
                            {
                                if (Maxtempvalue_degC <= 80)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("Measured FOD coil temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("FOD coil temperature exceed 60 deg , measured temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                            }
                            else
                            {
                                if (Maxtempvalue_degC <= 60)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("Measured FOD coil temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("FOD coil temperature exceed 60 deg , measured temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                            }
                        }
                        else
                        {
                            // Reached when TEMP1 is 20.0 or less, or no positive peak temperature
                            // was recorded.
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Tester failed to measured temperature, verify setup and re-run");
                        }
                    }
                }
                else
                {
                    // When either message is missing, the duration is measured from the detach
                    // message's stop time to the start of the last message in QiMsgList.
                    double stopTime = proxDetachMsgs.dStopTime;
                    double lastMsgReceived = ObjComm.m_StrmSrv.QiMsgList.Last().dStartTime;
                    double testDuration = lastMsgReceived - stopTime;
                    if (testDuration < 550)
                    {
                        if (icount > 5)
                        {
                            icount = 0;
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Tester reached maximum number of attempts, Please verify the setup by powercycling DUT and re-run the testcase");
                            return false;
                        }
                        // Unlike the branch above, the 50 mA reduction is not applied here: 0.62 A
                        // is retried as 620 mA, and anything below 0.4 A is raised to 400 mA.
                        double Idetach = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.ADC_ILOAD, lastMsgReceived - 0.1, 0.09);
                        while (Idetach < 0)
                        {
                            Thread.Sleep(100);
                            Idetach = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.ADC_ILOAD, lastMsgReceived - 0.1, 0.09);
                        }

                        if (Idetach * 1000 < 400)
                            Idetach = 0.400;
                        RunFOD_5432((int)(Idetach * 1000), qITestResult, coil, subtest);
                    }
                    else
                    {
                        // The averages here start at the last message time rather than one unit
                        // after the FWtx message. They use the same polling and the same pass
                        // limits as the branch above.
                        double Vrect = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP1, lastMsgReceived, 0.05);
                        while (Vrect <= 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            Vrect = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP1, lastMsgReceived, 0.05);

                        }
                        double VOUT = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP2, lastMsgReceived, 0.05);
                        while (VOUT <= 0)
                        {
                            System.Threading.Thread.Sleep(100);
                            VOUT = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.TEMP2, lastMsgReceived, 0.05);

                        }

                        if (Vrect > 20.0 && Maxtempvalue_degC > 0)
                        {
                            if (subtest == ComplianceSubtestEnum.Test_MP_TX_PERF_FOD_MP_TC6 || subtest == ComplianceSubtestEnum.Test_MP_TX_PERF_FOD_MP_TC6a)
                            {
                                if (Maxtempvalue_degC <= 80)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("Measured FOD coil temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("FOD coil temperature exceed 60 deg , measured temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                            }
                            else
                            {
                                if (Maxtempvalue_degC <= 60)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("Measured FOD coil temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("FOD coil temperature exceed 60 deg , measured temperature is " + Maxtempvalue_degC.ToString("##.##") + " C");
                                }
                            }
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Tester failed to measured temperature, verify setup and re-run");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the attempt with only a debug-log entry. The test result
                // keeps whatever state it had before.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_4_3_2 -> ValidateTest()" + ex);
            }
            return bStatus;
        }
        /// <summary>
        /// Runs one test-list entry until it has a verdict. An attempt shorter than 550 whose cut
        /// current is above 400 leads to a cool-down prompt and a retry 50 mA lower. Example: a cut
        /// at 700 runs the next attempt at 650, and a cut at 430 runs at 400. An attempt that
        /// lasted its full time, or was cut at 400 or less, is judged against maxtemp using the
        /// highest peak of all attempts for this entry.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp, CoilType coil)
        {
            bool bStatus = false;
            itempvalues.Clear();
            try
            {
                while(true)
                {
                    double testDuration = 0;
                    double detachCurrent = 0.0d;
                    //single test case
                    if(RunFODtestCase(dmaxcurrent_mA, coil, out testDuration, out detachCurrent))
                    {
                        // These flags are checked only after a successful attempt. If they are set
                        // before an attempt, RunFODtestCase returns false, and the entry ends in
                        // the thermomux-data INCOMPLETE branch instead.
                        if (ModuleHelper.ForceStoptestCase == true)
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.IsSkip_testCase == true)
                        {
                            break;
                        }
                        else
                        {
                            // If detach happen due to lower Imax.
                            if (testDuration > 0 && testDuration < 550)
                            {
                                DialogResult responseMessage = DialogResult.None;
                                // A detachCurrent of -1, set by RunFODtestCase after a step-mode
                                // load change, is not above 400. That attempt is therefore judged
                                // without a cool-down or a retry.
                                if (detachCurrent > 400)
                                {
                                    responseMessage = CoolDownFOD(detachCurrent);
                                }
                                else
                                {
                                    responseMessage = DialogResult.OK;
                                }

                                if (responseMessage == DialogResult.OK)
                                {
                                    if (detachCurrent <= 400)
                                    {
                                        // The limit is strict: a peak of 59.9 against 60 passes,
                                        // and exactly 60.0 fails. The peak comes from all attempts
                                        // stored for this entry, not only the last one.
                                        double maxvalue_degC = itempvalues.Max();
                                        if (maxvalue_degC < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue_degC.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue_degC.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                        }
                                        return bStatus;
                                    }
                                    else
                                    {
                                        // The cut current is truncated to an integer before
                                        // subtracting 50. Example: 437.8 becomes 437, then 387,
                                        // which is raised to the 400 floor.
                                        dmaxcurrent_mA = (int)detachCurrent - 50;
                                        if (dmaxcurrent_mA > 400)
                                        { }
                                        else
                                            dmaxcurrent_mA = 400;
                                    }
                                }
                                else
                                {
                                    // A Cancel reply from the cool-down prompt ends the entry as
                                    // INCOMPLETE.
                                    qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                                    qITestResult.UpdateTestDesc("Test aborted !");
                                    return bStatus;
                                }

                            }
                            else //test is successfull
                            {
                                double maxvalue_degC = itempvalues.Max();
                                if (maxvalue_degC < maxtemp)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue_degC.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue_degC.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                }
                                return bStatus;                          

                            }
                        }

                    }
                    else
                    {
                        // Reached whenever RunFODtestCase returns false, which includes both flag
                        // checks at its start and disabled temperature streaming.
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from an attempt or from Max() end the entry as INCOMPLETE and are
                // logged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_4_3_2 -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bStatus;
        }


        /// <summary>
        /// Performs one FOD attempt and returns true only when temperature streaming was active. It
        /// reports the measured duration and the load at which power was cut. The peak temperature
        /// is appended to itempvalues. When the load is 400 or less, the attempt is padded so that
        /// at least 550 has elapsed. The out values default to 0, and are overwritten on the paths
        /// below.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent)
        {
            bool bStatus = false;
            TestDuration = 0.0d;
            detachCurrent = 0.0d;
            // Counted before the flag checks, so skipped or stopped attempts still advance the
            // service-name suffix.
            icount++;
            if (ModuleHelper.ForceStoptestCase == true)
            {
                return false;
            }
            else if (ModuleHelper.IsSkip_testCase == true)
            {
                return false;
            }
            else
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,"FOD test case : Start: Max current: "+ dmaxcurrent_mA.ToString() +" mA");
                // These channels are streamed for the attempt. TEMP1 and TEMP2 carry the thermomux
                // readings, and ADC_ILOAD carries the load current.
                List<MeasurementChannels> measurementChannel = new List<MeasurementChannels>() {
                                                                 MeasurementChannels.IOUT,
                                                                 MeasurementChannels.IRECT,
                                                                 MeasurementChannels.P_Rx,
                                                                 MeasurementChannels.ADC_ILOAD,
                                                                 MeasurementChannels.TEMP1,
                                                                 MeasurementChannels.TEMP2};

                FWAppObj.FWHost.RTDataManager.ResetDataManager();
                //// Start the Measurements
                ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurementChannel, true, 95);
                if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable == true & FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
                {
                    bStatus = true;
                    /* Reset the tester*/
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    System.Threading.Thread.Sleep(30);
                    // Only the two coil types handled here get Q-factor, offset and coil-selection
                    // settings. Any other coil is started without selecting a coil.
                    if (coil == CoilType.WCL_TPR_PTC)
                    {
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                        ObjComm.objTester.CoilSelection(coil);
                    }
                    else if (coil == CoilType.CLP1_Spread_Test_Coil_CLPS)
                    {
                        // The range is inclusive here: potentialPower 5 to 10 gives offset 470,
                        // and above 10 gives 705. Below 5, no offset is set for the spread coil.
                        if ((int)ModuleHelper.potentialPower <= 10 && (int)ModuleHelper.potentialPower >= 5)
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
                        if ((int)ModuleHelper.potentialPower > 10)
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);

                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                        ObjComm.objTester.CoilSelection(coil);

                    }
                    System.Threading.Thread.Sleep(20);
                    ObjComm.objTester.ConfigureRPP(true, 3900);
                    // The spread coil runs at 12000 and every other coil at 5000.
                    int VRectmodified = 5000;
                     if (coil == CoilType.CLP1_Spread_Test_Coil_CLPS)
                        VRectmodified = 12000;
                    else if (coil == CoilType.WCL_TPR_PTC)
                        VRectmodified = 5000;

                    ObjComm.objTester.ConfigureRectifiedVolt(VRectmodified);
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    TeldeVio.QIHelper.IsFODTestEnabled = true;
                    // These two settings are made before StartTestCase so that the run starts in
                    // FOD mode with a 600 setting for the FOD test duration.
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    //// Start the test case

                    ObjComm.StartTestCase(29, 1, coil);
                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                    // Waits up to ten minutes. AddStatusMsgs supplies the expectation of an
                    // extended identification packet, with texts for whether communication has
                    // been established.
                    ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs());

                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                    // Tracking is stopped first, so the peak appended to itempvalues belongs to
                    // this attempt only.
                    double Maxtempvalue_degC = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(Maxtempvalue_degC);
                    // These searches cover the whole FWAserMsgList rather than only the entries
                    // after iFWmsgCount, and Find returns the first match.
                    AssersionMsg proxInduceMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FWtx);
                    AssersionMsg proxDetachMsgs = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FwAck);

                    // "TD_5_4_3_2_Heating_prevention_MP_BPT" = detach due to Temperature Threshold/FOD situation.
                    if (proxInduceMsg != null && proxDetachMsgs != null)
                    {
                        // Walks backward from the message before FWtx, down to index 1, and takes
                        // the load value of the nearest earlier ILoadChange as the cut current. If
                        // none is found, detachCurrent stays 0.
                        TestDuration = proxInduceMsg.dStartTime - proxDetachMsgs.dStopTime;
                        for (int ind = proxInduceMsg.iMsgInd - 1; ind > 0; ind--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[ind].msgType == MsgType.ILoadChange)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[ind].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without an FWtx message, the attempt is treated as cut at the configured
                        // maximum unless a later ILoadChange is found. The duration is the stop of
                        // the last message minus the detach start.
                        detachCurrent = dmaxcurrent_mA;
                        if (proxDetachMsgs != null)
                        {
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - proxDetachMsgs.dStartTime;
                            bool bTimeOutcheck = false;
                            // Only the most recent ILoadChange is used. A step-mode change sets
                            // both values to -1, so RunFOD judges the attempt without retrying and
                            // the 550 padding below applies.
                            for (int ind = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; ind > 0; ind--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[ind].msgType == MsgType.ILoadChange)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[ind].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[ind].eloadMode == EloadMode.Step)
                                        bTimeOutcheck = true;
                                    else
                                        bTimeOutcheck = false;
                                    break;
                                }
                            }
                            if(bTimeOutcheck == true)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }

                    // if the max temp data logging as less than 10 min.
                    // We'll wait for the remaining duration of 10 min.
                    if (dmaxcurrent_mA <= 400 & bStatus == true)
                    {
                        // Example: an attempt that ended at duration 420 waits 130 more, passed as
                        // 130000 to WaitFor. A duration of 550 or more adds no wait.
                        if(TestDuration < 550)
                        {
                            int reminingTime = 550 - (int)TestDuration;
                            ObjComm.WaitFor(reminingTime * 1000);
                        }
                    }
                }
                else
                {
                    // Temperature streaming was off, so nothing was configured or measured. The
                    // attempt returns false with the cut current equal to the configured maximum.
                    detachCurrent = dmaxcurrent_mA;
                    bStatus = false;
                }
            }

            /* Stop all the Services*/
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return bStatus;
        }

        /// <summary>
        /// Belo function is used to figure out that the 
        /// FOD has reached to Ambient temperature after performing the FOD test case.
        /// This funtion is user resposnible that they should ensure the Thermo-multiplexer
        /// will have the FOD proble connected & configured to measure the threaml force.
        /// This API will return you user response.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            // Defaults to Cancel. RunFOD treats any reply other than OK as an abort of the entry.
            DialogResult bStatus = DialogResult.Cancel;
            
            // The two checks read the same flag. When temperature data is enabled the thermomux is
            // closed before the prompt; when it is disabled, channels 1 and 2 are configured
            // instead.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });

            // The cut current is shown with up to three decimals: 700 is displayed as "700" and
            // 412.5 as "412.5". OK continues with a retry, and Cancel skips this test case.
            bStatus = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at "+cutOffCurrent.ToString("#0.###") + " mA " +
                      "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
                      MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            // The thermomux is closed after the reply, whichever button was pressed.
            ObjComm.objTester.CloseThermoMux();
            return bStatus;
        }

        /// <summary>
        /// Builds the status expectation used during the FOD wait in RunFODtestCase. It has a
        /// single element for the extended identification packet, with one text for when the packet
        /// has been received and one for when it has not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusList = new List<StatusMessageElement>();
            StatusMessageElement StatusMessageform = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, false, 1);
            StatusMessageform.strReceivedExpData = "Tester established Communication with BSUT.";
            StatusMessageform.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusList.Add(StatusMessageform);
            return new StatusMessage(statusList, 1);

        }
        #endregion
    }
}
