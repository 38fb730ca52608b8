/*
 * Runs a foreign-object heating test as a series of runs at shrinking load limits and grades it on
 * the hottest temperature seen. ExecuteTestcase prompts the operator and calls RunFOD with a 1000
 * mA starting load and a 60 °C limit. RunFOD repeatedly calls RunFODtestCase, which starts a named
 * stream service, drives the tester and waits for messages. It then records that run's peak
 * temperature in itempvalues and reports how long power lasted and the load at which it stopped.
 * When power stopped early above 50 mA, CoolDownFOD asks the operator to wait for cooling, and the
 * next run uses a lower load. The verdict is written straight into the result object; ValidateTest
 * only renames the last capture, using the run counter shared with RunFODtestCase.
 */
using System;
using System.Linq;
using TeldeVio;
using System.Collections.Generic;
using AppFrameWork;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using TelroTra;
using Newtonsoft.Json;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25a : iTestCase
    {
        #region members
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, including calls that
        /// return early, so the first run is 1. It suffixes the service and capture names and keys
        /// itempvalues, and it is not reset between ExecuteTestcase calls on the same instance.
        /// </summary>
        private int icount = 0;
        int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by icount. RunFOD grades on the largest value across all
        /// runs so far and reports that entry's key as the run number.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion members
        #region testcase methods
        public TD_10_2_2_Test_25a()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            iFWmsgCount = 0;
            // The answer to this prompt is not checked; result is overwritten below before it is
            // read.
            DialogResult result= FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // When the case is not selected, nothing runs and no validation helper is added.
            if (testCase.TestResultObject.m_IsSelected)
            {
                result = FWAppObj.FWHost.ShowMessage("Please place RFO#1 in between TPR#5 and Base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (result == DialogResult.OK)
                {
                    // Cleared here because RunFODtestCase returns false at once while
                    // IsSkip_testCase is set, which RunFOD would record as NOT_EXECUTED.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a limit of 60 on the highest
                    // temperature. RunFOD writes PASS, FAIL, ABORTED or NOT_EXECUTED into the
                    // result object itself.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.FOD));
                }
            }

            // Always false; the outcome is held in testCase.TestResultObject.
            return bResult;
        }

        /// <summary>
        /// Loops over runs until one ends the test: each iteration calls RunFODtestCase with the
        /// current load limit, then either stops with a verdict or lowers the limit and repeats.
        /// Returns false on every path, including after a caught exception, which is logged and
        /// recorded as ABORTED.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bResult = false;
            try
            {
                double TestDuration = 0;
                double dRPPPowerReading = 0;
                while (true)
                {
                    TestDuration = 0;
                    dRPPPowerReading = 0;
                    // A false result means the run did not start or temperature streaming was off;
                    // the else branch below records a single NOT_EXECUTED and leaves the loop
                    // without a retry.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out dRPPPowerReading, maxtemp))
                    {
                        // These three flags are checked in this order after each run, and the
                        // first one set decides the result. The latter two flags are cleared so
                        // they do not carry into a later test.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.PASS);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        // A positive duration below 550 is taken as power having been removed
                        // early. Zero (no negotiation-done assertion), 550 or more, or a negative
                        // value goes to the else branch, which grades the temperatures as they
                        // stand.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult result = DialogResult.None;
                            // Above 50, the operator must let the object cool before another run.
                            // At or below 50, no cooldown is asked because the loop will not run
                            // again.
                            if (dRPPPowerReading > 50)
                                result = CoolDownFOD(dRPPPowerReading);
                            else
                                result = DialogResult.OK;
                            if (result == DialogResult.OK)
                            {
                                if (dRPPPowerReading <= 50)
                                {
                                    // Max throws on an empty dictionary. It cannot be empty here
                                    // because the current run has just added its entry.
                                    double maxTemp = itempvalues.Values.Max();
                                    if (maxTemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => (x.Value == maxTemp)).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => (x.Value == maxTemp)).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return bResult;
                                }
                                // The next run's maximum load is the detach reading minus 50,
                                // floored at 50. A detach at 420 gives 370; one at 80 gives 30,
                                // which becomes 50. The loop then starts a new run.
                                dmaxcurrent_mA = (int)(dRPPPowerReading - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                // Cancel in the cooldown prompt aborts the whole test.
                                qITestResult.UpdateTestResult(TestResult.ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bResult;
                            }
                        }
                        else
                        {
                            // Passes when the highest run peak is at most maxtemp. FirstOrDefault
                            // picks the key of an entry equal to that peak, so with {1: 48.2, 2:
                            // 55.0} and a limit of 60 it reports 55 in run 2 and passes.
                            double maxTemp = itempvalues.Values.Max();
                            if (maxTemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => (x.Value == maxTemp)).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => (x.Value == maxTemp)).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return bResult;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex); qITestResult.UpdateTestResult(TestResult.ABORTED); qITestResult.UpdateTestDesc("unable to run complete Test case."); }
            return bResult;
        }

        /// <summary>
        /// Performs one run and returns true only when temperature streaming and temperature data
        /// were both enabled. TestDuration spans from negotiation done to detach start, or to the
        /// last QI message when no detach was seen. It stays 0 when there is no negotiation-done
        /// assertion.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool bResult = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount += 1;
            // These early returns skip both Start_Service and Stop_Service.
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> mU1list = new List<MeasurementChannels>() { MeasurementChannels.AC_Input_Current, MeasurementChannels.AC_Input_Voltage, MeasurementChannels.Output_Voltage, MeasurementChannels.Output_Current, MeasurementChannels.U1_TP_42A, MeasurementChannels.U2_TP_42A };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(this.testCase.TestId + icount.ToString(), mU1list, true, 495);
            // Without both temperature flags, no test is driven: the else branch sets
            // detachCurrent to the requested load and returns false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                bResult = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.FOD, true);
                Thread.Sleep(20);
                // The load steps between this run's maximum and a fixed minimum of 50.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak tracking is on only between here and the read below, so after
                // ResetDataManager, MaxTemperatureValue covers just this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, CoilType.FOD, SectionID.SECTION_3_11, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);
                // Suppose the last message is a SpecificRequest, and neither the
                // external-condition assertion, the detach-start assertion nor the
                // over-temperature flag has appeared. Then power is still on, so waiting continues
                // for whatever remains of the 10-minute delay.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.SpecificRequest && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TEST_State_EXT_COND) == null&& ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_DETACH_START) == null && !(ModuleHelper.fodReachedMaxTemp))
                {
                    // Takes the messages of the last verification phase. If there is none, Last()
                    // throws and RunFOD's catch records ABORTED.
                    List<QIMsg> lst = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x=>x.PhaseType== Phase_Type.Phase_Type_Verification).Last().qIMsgs;
                    // Elapsed span of the last verification phase. If _10_MinutesDelay were 600
                    // and the span 420, remaining would be 180 and the extra wait 190. If the span
                    // already meets the delay, remaining stays 0 and only 10 more is waited.
                    double lasttime = lst.Last().dStopTime - lst.First().dStartTime;
                    int remaining = 0;
                    if (lasttime < ObjComm.QITimingParameters._10_MinutesDelay)
                        remaining = ObjComm.QITimingParameters._10_MinutesDelay - (int)lasttime;

                    ObjComm.waitforvalidMsgsFOD(10, remaining + 10, iFWmsgCount, null, maxTemp, false);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double itemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Keyed by icount, which changes on every call, so no duplicate key arises.
                itempvalues.Add(icount, itemp);
                AssersionMsg asrt = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_DETACH_START);
                AssersionMsg asrt1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TEST_State_NEGO_DONE);
                // With both assertions, the duration runs from the end of negotiation to the start
                // of detach. The detach load is the EloadValue of the nearest Test_Error found by
                // walking back from the entry before iMsgInd. The walk stops before index 0, and
                // if no Test_Error is found, detachCurrent stays 0.
                if (asrt != null && asrt1 != null)
                {
                    TestDuration = asrt.dStartTime - asrt1.dStopTime;
                    for (int i = asrt.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.Test_Error)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a detach assertion, the requested maximum is the default load
                    // reading.
                    detachCurrent = dmaxcurrent_mA;
                    if (asrt1 != null)
                    {
                        // The duration then runs to the end of the last captured QI message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - asrt1.dStartTime;
                        bool iseloadtder = false;
                        // Takes the most recent Test_Error's load. When that error came in
                        // TD_eloadmode, detachCurrent becomes -1, which RunFOD treats like any
                        // value at or below 50.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.Test_Error)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.TD_eloadmode)
                                    iseloadtder = true;
                                else
                                    iseloadtder = false;
                                break;
                            }
                        }
                        if (iseloadtder)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                bResult = false;
            }
            // Reached on both branches, so a service started above is always stopped under the
            // same name.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(this.testCase.TestId + icount.ToString());
            return bResult;
        }

        /// <summary>
        /// Turns the thermomux on if temperature data is not enabled, then asks the operator to
        /// wait for ambient temperature. OK lets RunFOD retry at a lower load; Cancel makes it
        /// record ABORTED.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dr = DialogResult.Cancel;

            if (!(FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)) ObjComm.objTester.ConfigureThermoMux(true);
            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return dr;
        }

        /// <summary>
        /// Only renames the last run's capture from TestId plus icount to plain TestId. It grades
        /// nothing and returns false, because RunFOD has already written the verdict.
        /// </summary>
        public bool ValidateTest()
        {
            bool bresult = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex); }
            return bresult;
        }
        /// <summary>
        /// Builds the status prompt passed to the first wait: one expected SpecificRequest element
        /// decoded as ID_0x7c_TX, with the texts shown when it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusElement = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.ID_0x7c_TX);
            statusElement.strReceivedExpData = "Tester established Communication with BSUT.";
            statusElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusElement);
            return new StatusMessage(statusMessageElements, 1);
        }
        #endregion testcase methods

    }
}
