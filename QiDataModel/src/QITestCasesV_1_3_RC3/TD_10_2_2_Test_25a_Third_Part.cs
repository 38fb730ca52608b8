/*
 * Runs a foreign-object heating test in which the transmitter under test powers a load while a
 * probe on the thermomux records the FOD's peak temperature. ExecuteTestcase turns on temperature
 * data, prompts the operator for the wiring and the spacer, and hands off to RunFOD. RunFOD calls
 * RunFODtestCase repeatedly; each call starts a streaming session, configures the tester, waits
 * for the session messages and reports how long power lasted and the load current at which it
 * stopped. While power stops early above 50 mA, the operator cools the FOD and the next run uses a
 * load 50 mA lower. Otherwise the highest temperature recorded over all runs decides pass or fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25a_Third_Part : QiDataModel.QITestCases.iTestCase
    {
        #region Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on every RunFODtestCase call and appended to TestId, so Start_Service and
        /// Stop_Service in one run use the same session name and each retry gets a new one.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to zero in the constructor and in ExecuteTestcase, then passed unchanged to
        /// waitforvalidMsgsFOD on every run.
        /// </summary>
        private int iFWmsgCount = 0; 
        /// <summary>
        /// One peak temperature per run, kept across RunFOD's retries and never cleared here, so
        /// Max() covers every run made by this instance.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        #endregion

        #region Properties
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        #region Ctor

        public TD_10_2_2_Test_25a_Third_Part()
        {
            iFWmsgCount = 0;
            // Gets the tester communication object that supplies the tester, the stream service
            // and the message helpers used by every run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }
        #endregion
        public bool ExecuteTestcase()
        {
            bool bTCresult = false;
            iFWmsgCount = 0;
            //temperature data 
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult FODmesgResult;
            FODmesgResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
            ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
            MessageBoxOptions.DefaultDesktopOnly, true);
            // When the test case is not selected, the method only turns temperature data on and
            // off and shows the wiring prompt.
            if (testCase.TestResultObject.m_IsSelected)
            {
                FODmesgResult = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and RFO#1 then click Ok.",
                ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                MessageBoxOptions.DefaultDesktopOnly, true);
                if (FODmesgResult == DialogResult.OK)
                {
                    // Cleared here because RunFODtestCase returns false at once while the skip
                    // flag is set.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }
            // Turned off after the run whether the test passed, failed or was aborted.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return bTCresult;
        }

        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool result = false;
            try
            {
                // Each pass is one complete run; the loop ends only through a return or a break.
                for (; ; )
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    // A false return from any cause lands in the else branch, which reports
                    // missing thermomux data.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.Not_Empty);

                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }

                        #region validation from RunFOD
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            //break to skip test case
                            break;
                        }
                        // A duration above 0 and below 550 means power stopped before the
                        // 550-second window ended. A duration of 0 means no Start message was
                        // found, and that case takes the else branch.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult mesgResult = DialogResult.None;
                            // Above 50 mA the operator must cool the FOD before a retry. At 50 mA
                            // or below, including the -1 set for a resonance load, the run is
                            // judged directly.
                            if (detachCurrent > 50)
                                mesgResult = CoolDownFOD(detachCurrent);

                            else
                                mesgResult = DialogResult.OK;

                            if (mesgResult == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // The list is not empty here, because a true return from
                                    // RunFODtestCase always adds a value first.
                                    double MaxTempValue = itempvalues.Max();

                                    if (MaxTempValue < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);

                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTempValue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);

                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTempValue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);


                                    }
                                    return result;
                                }
                                // Steps the next run's maximum down by 50 mA below the detach
                                // point. A detach at 800 mA gives 750. A detach at 90 mA gives 40,
                                // which is raised to the 50 mA floor.
                                dmaxcurrent_mA = (int)detachCurrent - 50;
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;

                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test without a pass or
                                // fail verdict.
                                qITestResult.UpdateTestResult(TestResult.Not_Empty);

                                qITestResult.UpdateTestDesc("Test aborted !", -1);

                                return result;
                            }


                        }
                        else
                        {
                            // Reached when power held for the full window or no start time was
                            // found. The peak over all runs decides the result.
                            double MaxTempValue = itempvalues.Max();

                            if (MaxTempValue < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);

                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTempValue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);

                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTempValue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            return result;
                        }
                        #endregion
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.Not_Empty);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }



            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as an incomplete run; result stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.Not_Empty);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return result;
        }

        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool Result = false;
            TestDuration = 0; detachCurrent = 0;
            // Incremented before the early returns, so even aborted calls consume a session
            // number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,"FOD test case : Start: Max current: "+ dmaxcurrent_mA +" mA");
            List<MeasurementChannels> measurementlist = new List<MeasurementChannels>() {

                MeasurementChannels.Voltage,
                MeasurementChannels.Current,
                MeasurementChannels.Power,
                 MeasurementChannels.f_ping,
                  MeasurementChannels.opFreq,
                  MeasurementChannels.DutyCycle
            };
            // Clears the previous run's data before the new session starts, so the temperature and
            // messages read later belong to this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager(); //prepare the data acqusition
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), (measurementlist), true, 495);

            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                Result = true;
                // The coil must be off the base station while the tester is reconfigured; it is
                // placed back only after the test case has started.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                //clear the previous test case
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                //configure 5.0mm Spacer
                ObjComm.objTester.CoilSelection(CoilType.FODcoil_5_0);
                Thread.Sleep(20);
                //configure Maximum loads
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                // The maximum load is the value RunFOD lowers on each retry; the minimum stays at
                // 50 mA.
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                // Peak tracking is on only while the session runs. It is switched off before
                // MaxTemperatureValue is read, so the value read is this run's peak.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                // Test duration set for this FOD run, in milliseconds.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.FODcoil_5_0, SectionID.s13_Foreignobject, false, false, null, false);

                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Blocks until the expected signal-strength message arrives or the waits run out,
                // per the inline comment, so the message list below is complete for this run.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A()); // wait for 10 secs and 550 sec vailidation startup
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double TempC_value = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(TempC_value);

                //Total time to detach 
                AssersionMsg MsgFODeventResult = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Fail);
                AssersionMsg MsgIPmsg500result = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Start);
                if (MsgFODeventResult != null && MsgIPmsg500result != null)
                {
                    TestDuration = (MsgFODeventResult.dStartTime - MsgIPmsg500result.dStopTime);
                    // Scans backwards from the entry before the Fail for the latest load-setting
                    // message, whose value is the load at cut-off. The loop stops at index 1, so
                    // index 0 is never checked.
                    for (int iIndex = (MsgFODeventResult.iMsgInd - 1); iIndex > 0; iIndex--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[iIndex].msgType == MsgType.CCReqOpEloadInit)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iIndex].EloadValue; //mA
                            break;
                        }
                    }

                }
                else
                {
                    // With no Fail entry, power was not cut, so the detach current defaults to the
                    // configured maximum unless a load-setting message is found below.
                    detachCurrent=(double) dmaxcurrent_mA;
                    if (MsgIPmsg500result != null)
                    {
                        // Without a cut, the duration runs from the Start entry to the last
                        // message received.
                        TestDuration = (ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - MsgIPmsg500result.dStartTime);
                        var IsResonaceFrq = false;
                        for (int iIndex = (ObjComm.m_StrmSrv.FWAserMsgList.Count - 1); iIndex > 0; iIndex--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[iIndex].msgType == MsgType.CCReqOpEloadInit)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iIndex].EloadValue; //mA
                                // When the latest load setting was in resonance mode, both
                                // currents are set to -1. That sends RunFOD to the final
                                // temperature check and satisfies the wait condition below.
                                if (ObjComm.m_StrmSrv.FWAserMsgList[iIndex].eloadMode == EloadMode.ResonanceDesc)
                                    IsResonaceFrq = true;
                                else
                                    IsResonaceFrq = false;
                                break;
                            }
                        }
                        if (IsResonaceFrq)
                        {
                            detachCurrent = -1; // in mA
                            dmaxcurrent_mA =-1; // in mA
                        }
                    }
                }
                // The single & evaluates both sides. Once the load is at the 50 mA floor, the rest
                // of the 550-second window is waited out; for example, a 300-second duration waits
                // 250 s (250000 ms).
                if (dmaxcurrent_mA <= 50 &(Result))
                {
                    //calculate the remaing time
                    if (TestDuration < 550)
                    {
                        var WaitTime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(WaitTime * 1000);
                    }
                }
            }
            else
            {
                // Without the thermomux stream, no session runs and the caller receives false.
                detachCurrent = (double)dmaxcurrent_mA;
                Result = false; //failed to get Thermomux data
            }



            // Uses the same name built at Start_Service; icount has not changed since then.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return Result;
        }

        /// <summary>
        /// Lets the FOD return to ambient temperature between runs and asks whether to continue. OK
        /// lets RunFOD retry with a lower load; Cancel makes it abort the test.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult mesgResult = DialogResult.Cancel;
            // During a run temperature data is enabled, so the close branch normally applies. The
            // reopen branch, using channel 1 for ambient and channel 2 for the FOD, runs only when
            // data is disabled.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 }); //1 for ambient temp and 2 for FOD

            // The "#0.###" format prints 800 as "800" and 812.5 as "812.5".
            mesgResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at "
                 + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            // The thermomux is closed again after the dialog in either branch.
            ObjComm.objTester.CloseThermoMux();
            return mesgResult;

        }
        public bool ValidateTest()
        {
            bool Result = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return Result;
        }

        /// <summary>
        /// Builds the expectation passed to waitforvalidMsgsFOD: a single element for the
        /// signal-strength message, with operator text for when it arrives and for when it is still
        /// missing.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> stList = new List<StatusMessageElement>();
            StatusMessageElement ste1;

            ste1 = new StatusMessageElement(MsgType.CCReqSignalStrength, false, 1);
            ste1.strReceivedExpData = "Tester established Communication with BSUT.";
            ste1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            stList.Add(ste1);
            return new StatusMessage(stList, 1);
        }

    }
}
