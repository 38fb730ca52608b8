/*
 * Runs a Qi foreign-object (FOD) heating test: the operator is prompted to wire the thermomux
 * probes and place a reference object, then the base station is driven under a configurable
 * maximum load while the object's peak temperature is recorded. ExecuteTestcase calls RunFOD,
 * which repeatedly calls RunFODtestCase; each pass starts a streaming service, waits for messages
 * and reports the run duration and the load at which power was removed. After an early cut above
 * 50, CoolDownFOD waits for the object to cool and the next pass uses a lower maximum load. Peaks
 * from every pass collect in itempvalues, whose largest value sets PASS or FAIL.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Test case driven through the iTestCase members; results are written to
    /// testCase.TestResultObject rather than through the return values.
    /// </summary>
    public class TD_10_2_2_Test_25a_First_Part : iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on every RunFODtestCase call and never reset here, so each pass builds a
        /// different service id from TestId and this counter.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to zero in the constructor and in ExecuteTestcase and passed to
        /// waitforvalidMsgsFOD; nothing in this class changes it otherwise.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each pass, appended in RunFODtestCase and never cleared in this
        /// class, so Max() covers every pass made by this instance.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        public TD_10_2_2_Test_25a_First_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool blnResult = false;
            iFWmsgCount = 0;
            // Must be set before RunFODtestCase, which only runs the test while both this flag and
            // TemperatureStreamEnable are true.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            if (testCase.TestResultObject.m_IsSelected)
            {
                result = FWAppObj.FWHost.ShowMessage("Please place RFO#1 in between TPR#5 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (result == DialogResult.OK)
                {
                    // Cleared so that a skip left over from an earlier test does not end RunFOD on
                    // its first pass.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at 1000 as the maximum load, with 60 as the temperature limit passed
                    // to RunFOD.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }

            }
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            // Always false; the verdict is recorded in TestResultObject.
            return blnResult;
        }
        /// <summary>
        /// Loops until a verdict is reached: each pass runs the test at dmaxcurrent_mA and, while
        /// power keeps being removed early above 50, lowers the limit and retries. Every exit path
        /// writes a result and description, and the method itself always returns false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool blnResult = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0, detachCurrent = 0;
                    // A false return (no temperature stream, or a stop or skip flag already set)
                    // is reported with the thermomux message below and ends the loop.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        {
                            // Only a run shorter than 550 counts as an early power cut needing
                            // cooldown and possibly a retry; zero or a full-length run goes
                            // straight to the verdict.
                            if (TestDuration > 0 && TestDuration < 550)
                            {
                                DialogResult result = DialogResult.None;
                                // A detach current of 50 or less, including the -1 set for a
                                // constant-load run, needs no cooldown and goes directly to
                                // evaluation.
                                if (detachCurrent > 50)
                                    result = CoolDownFOD(detachCurrent);
                                else
                                    result = DialogResult.OK;
                                if (result == DialogResult.OK)
                                {
                                    if (detachCurrent <= 50)
                                    {
                                        // Largest peak over all passes so far, not just the last
                                        // one.
                                        double MaxTemperatureValue = itempvalues.Max();
                                        if (MaxTemperatureValue < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemperatureValue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemperatureValue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }

                                        return blnResult;
                                    }
                                    else
                                    {
                                        // Next pass uses 50 below the detach point: a cut at 800
                                        // gives 750, one at 90 gives 40, which is raised to the
                                        // floor of 50.
                                        dmaxcurrent_mA = (int)(detachCurrent - 50);
                                        if (dmaxcurrent_mA <= 50) dmaxcurrent_mA = 50;

                                    }

                                }
                                else
                                {
                                    // Cancel in the cooldown dialog ends the test as failed.
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("Test aborted !");
                                    return blnResult;
                                }
                            }
                            else
                            {
                                double MaxTemperatureValue = itempvalues.Max();
                                // This branch compares with the fixed value 60, while the
                                // description text prints maxtemp.
                                if (MaxTemperatureValue < 60)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemperatureValue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemperatureValue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }

                                return blnResult;
                            }
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }



            }
            catch (Exception ex)
            {
                // The log text names ValidateTest although the exception was raised in RunFOD.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return blnResult;
        }
        /// <summary>
        /// Runs one FOD pass at the given maximum load. It returns true only when the temperature
        /// stream is active, and reports through the out parameters how long the power transfer
        /// lasted and the load recorded when it ended.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool blnResult = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount = icount + 1;
            // These early returns happen before Start_Service, so Stop_Service is not called for
            // them.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> Channels = new List<MeasurementChannels>() { MeasurementChannels.VRECT, MeasurementChannels.VOUT, MeasurementChannels.IIN, MeasurementChannels.IOUT, MeasurementChannels.Fsw, MeasurementChannels.Vbridge };
            // Clears the previous pass's data so the stream and maximum temperature belong to this
            // pass only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, Channels, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                blnResult = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.QiUndefined);
                System.Threading.Thread.Sleep(20);
                // Load configuration runs after the coil is removed and before
                // StartTestCase_V_1_3, with a fixed minimum of 50.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Max-temperature tracking runs only between here and the reset after the message
                // wait, so MaxTemperatureValue covers just this pass.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.QiUndefined, SectionID.NA, false, false, null);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Blocks until the expected COM status message from AddStatusMsgs_A is seen or the
                // wait gives up.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double MaxTemperatureValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(MaxTemperatureValue);
                // The Terminated and Started assertions bound the transfer; either may be missing
                // if the transmitter never stopped or never started.
                AssersionMsg obj_EndAsertion = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Terminated);
                AssersionMsg obj_StartAsertion = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Started);

                if (obj_EndAsertion != null && obj_StartAsertion != null)
                {
                    // Duration runs from the stop time of the Started assertion to the start time
                    // of the Terminated one.
                    TestDuration = obj_EndAsertion.dStartTime - obj_StartAsertion.dStopTime;
                    // Walks backwards from the message before termination to the latest BCD entry,
                    // whose load is taken as the detach current; index 0 is never examined.
                    for (int iqimsg = obj_EndAsertion.iMsgInd - 1; iqimsg > 0; iqimsg--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[iqimsg].msgType == MsgType.BCD)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iqimsg].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a termination, the configured maximum is the default detach current.
                    detachCurrent = dmaxcurrent_mA;
                    if (obj_StartAsertion != null)
                    {
                        // Duration then runs to the stop time of the last received Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - obj_StartAsertion.dStartTime;
                        bool IsEloadConst = false;
                        for (int iqimsg = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; iqimsg > 0; iqimsg--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[iqimsg].msgType == MsgType.BCD)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iqimsg].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[iqimsg].eloadMode == EloadMode.NormalCmd)
                                    IsEloadConst = true;
                                break;
                            }
                        }
                        // A latest BCD entry in NormalCmd mode marks the run as constant-load:
                        // both values become -1, which RunFOD treats as needing no cooldown.
                        if (IsEloadConst)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
                // At the lowest load (50 or below, including -1) the pass is padded to 550: a
                // duration of 400.7 truncates to 400 and gives WaitFor(150 * 1000).
                if (dmaxcurrent_mA <= 50 & blnResult)
                {
                    if (TestDuration < 550)
                    {
                        int iTimeout = 550 - (int)TestDuration;
                        ObjComm.WaitFor(iTimeout * 1000);
                    }
                }
            }
            else
            {
                // The pass did not run, so the requested maximum is reported back as the detach
                // current.
                detachCurrent = dmaxcurrent_mA;
                blnResult = false;
            }
            // Uses the same id expression as Start_Service, so it must run before icount changes
            // on the next call.
            ObjComm.Stop_Service(testCase.TestId + icount);
            return blnResult;

        }
        /// <summary>
        /// Lets the operator wait until the object returns to ambient temperature, returning OK to
        /// continue or Cancel to abort. The thermomux is closed again before returning.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult res = DialogResult.Cancel;
            // Both checks read the same flag: when set the thermomux is closed, when clear it is
            // configured on channels 1 and 2.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            res = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            ObjComm.objTester.CloseThermoMux();
            return res;
        }
        /// <summary>
        /// The try block is empty, so this always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool blnResult = false;
            try
            {
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return blnResult;
        }

        /// <summary>
        /// Builds the expected status list for waitforvalidMsgsFOD: one COM element with texts for
        /// when communication with the base station is received and when it is not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> FWStatusmsglist = new List<StatusMessageElement>();
            StatusMessageElement StatusMessage1 = new StatusMessageElement(MsgType.COM, false, 1);
            StatusMessage1.strReceivedExpData = "Tester established Communication with BSUT.";
            StatusMessage1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            FWStatusmsglist.Add(StatusMessage1);
            return new StatusMessage(FWStatusmsglist, 1);
        }
    }
}
