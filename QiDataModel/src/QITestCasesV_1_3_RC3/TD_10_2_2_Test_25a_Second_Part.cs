/*
 * Runs a foreign-object-detection heating test on a base station and judges it by the highest
 * temperature reached. ExecuteTestcase turns on temperature data and prompts for the probes and
 * spacer, then calls RunFOD with a 1000 mA ceiling and a 60 °C limit. RunFOD repeats
 * RunFODtestCase, where each pass streams measurements, sets the load up to the ceiling and finds
 * the load current at which power stopped. If power stops early above 50 mA, CoolDownFOD waits for
 * the operator and the next pass uses a ceiling 50 mA lower. Each pass adds its peak temperature
 * to itempvalues, and the verdict compares that list's maximum with the limit.
 */
using System;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25a_Second_Part : QITestCases.iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Added to the test ID to name each pass's streaming service. Start_Service and
        /// Stop_Service in one pass share the name, while separate passes get different names.
        /// </summary>
        int icount = 0;
        int iFWmsgCount =0;
        /// <summary>
        /// Holds the peak temperature from each pass. It is never cleared here, so the verdict
        /// covers every pass run on this instance.
        /// </summary>
        List<double> itempvalues = new List<double>();

        public TD_10_2_2_Test_25a_Second_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The outcome goes into testCase.TestResultObject, and the returned value stays false.
        /// TemperatureDataEnabled is on for the whole run, and RunFODtestCase only measures while
        /// it is on.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            iFWmsgCount = 0;
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            DialogResult _userOption = FWAppObj.FWHost.ShowMessage(
                    "Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                          ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            // The test runs only when the result object is marked selected. Otherwise only the
            // probe prompt is shown.
            if (testCase.TestResultObject.m_IsSelected)
            {
                _userOption = FWAppObj.FWHost.ShowMessage(
                    "Please place 2.0mm Spacer in between TPR#5 coil and RFO#1 then click Ok.",
                          ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (_userOption == DialogResult.OK)
                {
                    // Clears the skip flag so a skip left over from earlier does not make
                    // RunFODtestCase return false at once.
                    ModuleHelper.IsSkip_testCase = false;                   

                    RunFOD(1000,testCase.TestResultObject,60);
                  
                }
            }

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            return bRetVal;
        }

        /// <summary>
        /// Loops until it reaches a verdict, an abort or a skip. When power stops in under 550 at a
        /// load above 50 mA, the operator lets the object cool, and the next ceiling is the cut-off
        /// minus 50, floored at 50. Example: a cut-off at 720 mA gives 670 on the next pass, and a
        /// cut-off at 80 mA gives 30, raised to 50.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bRetVal = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    // RunFODtestCase returns false when temperature data is unavailable or a stop
                    // or skip flag was set. All three cases end in the ABORT of the else branch
                    // below.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        // The flags are checked again after a completed pass because they may be
                        // set during it. A skip leaves the result as it was.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORT);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        // Other durations, including 0 when no Start message was found, go
                        // straight to the verdict in the else branch.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult _userOption = DialogResult.None;
                            // A detach current of 50 mA or less, including the -1 set when the
                            // last load assertion was ON, skips the cool-down and goes to the
                            // verdict.
                            if (detachCurrent > 50)
                                _userOption = CoolDownFOD(detachCurrent);
                            else
                                _userOption = DialogResult.OK;

                            if (_userOption == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // itempvalues is never empty here, because RunFODtestCase adds
                                    // an entry whenever it returns true, so Max does not throw.
                                    var maxtempval = itempvalues.Max();
                                    if (maxtempval < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempval.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempval.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    return bRetVal;
                                }
                                // The next pass runs with a ceiling 50 mA below the cut-off load.
                                dmaxcurrent_mA = (int)(detachCurrent - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;

                            }
                            else
                            {
                                // Cancel in CoolDownFOD ends the case as ABORT.
                                qITestResult.UpdateTestResult(TestResult.ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bRetVal;
                            }

                        }
                        else
                        {
                            // Reached when the pass ran past the early window or no Start message
                            // gave a duration. The peak over all passes decides PASS or FAIL.
                            var maxtempval = itempvalues.Max();
                            if (maxtempval < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempval.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempval.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            return bRetVal;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.ABORT);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, such as one from a tester call, is logged and ends the case as
                // ABORT.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bRetVal;
        }
        /// <summary>
        /// Runs one streamed pass at the given load ceiling and reports the power-transfer duration
        /// and the load current when power stopped. It returns true only when both the temperature
        /// stream and temperature data are enabled, and then it also records the peak temperature.
        /// dmaxcurrent_mA is a value parameter, so the -1 set below only affects this call's wait
        /// check.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool bRetVal = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            // A stop or skip flag returns false before any service is started, so no Stop_Service
            // call is needed.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            else if (ModuleHelper.IsSkip_testCase)
                return false;
            else
            {


                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");

                List<MeasurementChannels> channels = new List<MeasurementChannels>()
                {
                    MeasurementChannels.Vbus,
                    MeasurementChannels.Ibus,
                    MeasurementChannels.VIN,
                    MeasurementChannels.IIN,
                    MeasurementChannels.PART_RECT,
                    MeasurementChannels.PART_EFF,
                };
                FWAppObj.FWHost.RTDataManager.ResetDataManager();

                ObjComm.Start_Service(testCase.TestId + icount, channels, true, 495);

                if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    bRetVal = true;
                    // The operator removes the coil before the tester is configured and puts it
                    // back only after StartTestCase_V_1_3.
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",
                           ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    Thread.Sleep(30);
                    ObjComm.objTester.CoilSelection(CoilType.TPR_5_0);
                    Thread.Sleep(20);
                    // For this pass, the load is bounded between 50 mA and the ceiling.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                    ObjComm.objTester.ConfigureMinimumLoad(50);
                    // Peak tracking runs from here to the end of the wait, and MaxTemperatureValue
                    // is read right after it is turned off.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    QIHelper.IsFODTestEnabled = true;
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase_V_1_3(1, CoilType.TPR_5_0, SectionID.FOD, false, false, null, false, -1);

                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                    
                  
                    // Waits for the expected status messages built by AddStatusMsgs_A.
                    ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());
                    
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double max = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(max);

                    // The FarzFOD and Start status messages bound the power-transfer window. Find
                    // returns the first match, or null when there is none.
                    var PTXStopped = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FarzFOD);
                    var PowerTransferStart = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Start);

                    if (PTXStopped != null && PowerTransferStart != null)
                    {

                        // The duration runs from the end of the Start message to the start of the
                        // FarzFOD message.
                        TestDuration = PTXStopped.dStartTime - PowerTransferStart.dStopTime;

                        // Scans back from the message before FarzFOD to the nearest load
                        // assertion, whose load value is taken as the cut-off current.
                        for (int i = PTXStopped.iMsgInd - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == TeldeVio.MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }

                    }
                    else
                    {
                        // Without a FarzFOD message, the detach current defaults to this pass's
                        // ceiling.
                        detachCurrent = dmaxcurrent_mA;
                        if (PowerTransferStart != null)
                        {
                            // The duration then runs from the start of the Start message to the
                            // end of the last Qi message.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - PowerTransferStart.dStartTime;

                            bool bIsLastEloadValueON = false;
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == TeldeVio.MsgType.ELOAD_ASSERTION)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ON)
                                        bIsLastEloadValueON = true;
                                    else
                                        bIsLastEloadValueON = false;
                                    break;
                                }
                            }
                            // If the most recent load assertion switched the load ON, both values
                            // become -1. RunFOD then goes straight to the verdict.
                            if (bIsLastEloadValueON)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }
                    // Example: with the ceiling at 50 or -1 and a duration of 430, this waits 120
                    // × 1000 through WaitFor, filling the window up to 550 before the verdict.
                    if (dmaxcurrent_mA <= 50 && bRetVal)
                    {
                        if (TestDuration < 550)
                        {
                            int iwait_sec = 550 - ((int)TestDuration);                           
                            ObjComm.WaitFor(iwait_sec * 1000, null);
                        }
                    } 
                }
                else
                {
                    // Without temperature data, the detach current is the ceiling and the pass
                    // returns false, so RunFOD aborts.
                    detachCurrent = dmaxcurrent_mA;
                    bRetVal = false;
                }
                // Uses the same service name as Start_Service: testCase.TestId plus icount.
                ObjComm.Stop_Service(testCase.TestId + icount);
            }
            return bRetVal;

        }
        /// <summary>
        /// Lets the object cool after a cut-off. It closes the thermomux if temperature data is on,
        /// or configures channels 1 and 2 if it is off. It then asks the operator for OK once
        /// ambient temperature is reached, or Cancel to skip, and closes the thermomux. RunFOD
        /// retries on OK and aborts on anything else.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {

            DialogResult _userOption = DialogResult.Cancel;
            if(FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new System.Collections.Generic.List<int>() { 1, 2 });
            _userOption = ObjComm.ShowMessageFODTestCases(
                "Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                      ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            ObjComm.objTester.CloseThermoMux();   
            return _userOption;
        }
        /// <summary>
        /// Returns false. The verdict for this case is written in RunFOD.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetVal;
        }
        /// <summary>
        /// Builds the message set for waitforvalidMsgsFOD: one SPECfwRev element, with the texts
        /// shown when communication with the BSUT is or is not established.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            var lstStsMsgs = new List<StatusMessageElement>();

            StatusMessageElement stsMsg1 = new StatusMessageElement(TeldeVio.MsgType.SPECfwRev, false, 1);
            stsMsg1.strReceivedExpData = "Tester established Communication with BSUT.";
            stsMsg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStsMsgs.Add(stsMsg1);
            return new StatusMessage(lstStsMsgs, 1);


        }
    }
}
