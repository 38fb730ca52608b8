/*
 * Performs a foreign-object temperature test in which the operator wires the thermomux probes and
 * places a 2.0mm spacer between the TPR#5 coil and RFO#2. ExecuteTestcase enables temperature data
 * and calls RunFOD. RunFOD repeatedly calls RunFODtestCase, which opens a streaming session,
 * starts the tester with a load cap, records the peak temperature and returns the run duration and
 * cut-off current. A cut-off above 50 mA leads to CoolDownFOD and a lower cap. Otherwise the
 * largest recorded peak decides the verdict written to the test result.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
   public class TD_10_2_2_Test_25c_Second_Part:iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
        private List<QIvalidationhelper> _qivalidation = null;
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
        private int icount = 0;
        /// <summary>
        /// Reset to 0 in the constructor and ExecuteTestcase and not modified otherwise, so
        /// waitforvalidMsgsFOD always gets 0 from this class.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Gains one peak per run of RunFODtestCase that passed the streaming check. It is never
        /// emptied in this class, so repeated executions on one instance keep older peaks in the
        /// maximum.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        public TD_10_2_2_Test_25c_Second_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The boolean result is false on all paths; RunFOD records PASS, FAIL or error on
        /// testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            iFWmsgCount = 0;
            // This flag must be true, together with TemperatureStreamEnable, for RunFODtestCase to
            // run the tester. It is reset on exit in every case.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult dlgRes = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
           
            // A test that is not selected shows only the wiring prompt and leaves the result
            // untouched.
            if (testCase.TestResultObject.m_IsSelected)
            {
                
                dlgRes = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#2 then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (dlgRes == DialogResult.OK)
                {
                    // A stale skip flag would make RunFODtestCase return false at once, which
                    // RunFOD reports as a thermomux error, so it is cleared first.
                    ModuleHelper.IsSkip_testCase = false;
                    // The initial cap is 1000 mA and the limit is 60 °C. The return value is
                    // discarded.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
               
            }
         
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return ret;
        }
        /// <summary>
        /// Repeats runs until a verdict, an abort or a failed run. The return value is false on
        /// every path.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
           
            bool Restarttest = false;
            try
            {
                while (true)
                {
                    double detattemperature = 0.0;
                    double detCurrent = 0.0;
                    // The value written to detattemperature is the TestDuration out parameter. A
                    // false return leads to the error branch below.
                    if (RunFODtestCase(dmaxcurrent_mA, out detattemperature, out detCurrent))
                    {
                        // Checked after the run because a stop or skip can be requested while it
                        // is in progress.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.eError);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        // Only a duration strictly between 0 and 550 allows a retry. A duration of
                        // 0 from a missing TestStarted message falls to the immediate verdict.
                        if (detattemperature > 0 && detattemperature < 550)
                        {
                            DialogResult res = DialogResult.None;
                            // The cool-down prompt appears only when cut-off exceeds 50 mA. A
                            // cut-off of -1 (constant load) or 0 (no ILoad found) goes straight to
                            // the verdict.
                            if (detCurrent > 50)
                            {
                                res = CoolDownFOD(detCurrent);
                            }
                            else
                                res = DialogResult.OK;
                            if (res == DialogResult.OK)
                            {
                                if (detCurrent <= 50)
                                {
                                    // The maximum spans every stored peak. The list holds at least
                                    // this run's peak because it is added before RunFODtestCase
                                    // returns true.
                                    double MaxTemp = itempvalues.Max();
                                    if (MaxTemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return Restarttest;
                                }
                                
                                // The next cap is the cut-off minus 50, with a floor of 50. For
                                // example, a cut-off of 430 gives 380, while 70 gives 20, which
                                // becomes 50. The loop then runs again.
                                dmaxcurrent_mA = (int)(detCurrent - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test as aborted.
                                qITestResult.UpdateTestResult(TestResult.eError);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return Restarttest;
                            }
                        }else
                        {
                            // The comparison here uses the literal 60, while the message text
                            // prints maxtemp.
                            double MaxTemp = itempvalues.Max();
                            if (MaxTemp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return Restarttest;
                        }
                    }else
                    {
                        // Also reached when RunFODtestCase returned false because of a stop or
                        // skip flag.
                        qITestResult.UpdateTestResult(TestResult.eError);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as an error result, and the loop stops.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.eError);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return Restarttest;
        }
        /// <summary>
        /// Runs one tester attempt in a session named TestId plus icount. It returns true only when
        /// temperature streaming and data are both enabled.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool state = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented even on the early returns, so each call uses a new session name.
            // Start_Service and Stop_Service share that name.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> ldchannels = new List<MeasurementChannels>() {
                        MeasurementChannels.eIinMeasured,
                        MeasurementChannels.eVrectMeasured,
                        MeasurementChannels.eIoutMeasured,
                        MeasurementChannels.eVoutMeasured,
                        MeasurementChannels.ePowerdissipation ,
                        MeasurementChannels.eForeignObject
                    };



            // The service starts before the streaming check, and Stop_Service at the end runs on
            // both branches.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), ldchannels, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                state = true;
                // The coil stays off the station while the tester is cleared and configured. It
                // goes back on only after the test has been started.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection((CoilType)10);
                Thread.Sleep(20);
                // The load is bounded by this call's cap and a fixed 50 mA minimum.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak capture is enabled before the start and disabled after the wait.
                // MaxTemperatureValue is read only after that.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(DataStreamComponents.Volt, (CoilType)10, (SectionID)13, false, false, null, false);
               m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double MaxTempballdet = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(MaxTempballdet);
                // Find returns the first message with the given status, or null.
                AssersionMsg payloadstoptime = ObjComm.m_StrmSrv.FWAserMsgList.Find((x) => (x.testStatus == TestStatus.TestComplete));
                AssersionMsg penpingstarttime = ObjComm.m_StrmSrv.FWAserMsgList.Find((x) => (x.testStatus == TestStatus.TestStarted));
                if (payloadstoptime != null && penpingstarttime != null)
                {
                    // Completion start time minus TestStarted stop time. For example, 40.0 and
                    // 260.0 give 220.0.
                    TestDuration = (payloadstoptime.dStartTime - penpingstarttime.dStopTime);
                    // Searches backward from the message before completion down to index 1 for the
                    // closest ILoad. Without one, detachCurrent remains 0.
                    for (int x = payloadstoptime.iMsgInd - 1; x > 0; x--)
                    {
                        if (((MsgType)ObjComm.m_StrmSrv.FWAserMsgList[x].msgType == MsgType.ILoad))
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[x].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a completion message, the cut-off defaults to the cap used for this
                    // run.
                    detachCurrent = dmaxcurrent_mA;
                    if (penpingstarttime != null)
                    {
                        // Without completion, the duration is measured to the last received
                        // message. This throws if AllQImsgs is empty, and RunFOD reports that.
                        TestDuration = (ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - penpingstarttime.dStartTime);
                        bool Isconstload = false;
                        // Uses the newest ILoad in the list and records whether its eloadMode is
                        // eCPL.
                        for (int x = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; x > 0; x--)
                        {
                            if (((MsgType)ObjComm.m_StrmSrv.FWAserMsgList[x].msgType == MsgType.ILoad))
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[x].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[x].eloadMode == EloadMode.eCPL)
                                    Isconstload = true;
                                else
                                    Isconstload = false;
                                break;
                            }
                        }
                        if (Isconstload)
                        {
                            // A -1 cut-off stops retries in RunFOD. The local -1 cap lets the wait
                            // below run.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }

                }


                // Both operands of & are evaluated, and state is true here. The wait fills the run
                // out to 550. For example, a duration of 430 gives 120 and WaitFor(120000).
                if (dmaxcurrent_mA <= 50 & state)
                {
                    if (TestDuration < 550)
                    {
                        int pingreminder = 550 - (int)TestDuration;
                        ObjComm.WaitFor(pingreminder * 1000);
                    }

                }
            }
            else
            {
                // When temperature streaming is missing, the cut-off is set to the cap and false
                // is returned without any tester calls.
                detachCurrent = dmaxcurrent_mA;
                state = false;

            }
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return state;
        }
        /// <summary>
        /// Shows the cool-down dialog with the cut-off current and returns OK or Cancel. The
        /// thermomux is closed afterwards in both cases.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dlgres = DialogResult.Cancel;
            // With temperature data on, the thermomux is closed first. With it off, channels 1 and
            // 2 are configured before the prompt.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            dlgres = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            ObjComm.objTester.CloseThermoMux();
            return dlgres;
        }
        public bool ValidateTest()
        {
            bool ret = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Describes the one expected status, a ping response with messages for received and not
        /// received. It is given a count of 1 and passed to waitforvalidMsgsFOD.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMsgElementCol = new List<StatusMessageElement>();
            StatusMessageElement pingRespMsg = new StatusMessageElement(MsgType.PingRespMsg, false, EdgeType.NA);
            pingRespMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            pingRespMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElementCol.Add(pingRespMsg);
            return new StatusMessage(statusMsgElementCol, 1);
        }

    }


}
