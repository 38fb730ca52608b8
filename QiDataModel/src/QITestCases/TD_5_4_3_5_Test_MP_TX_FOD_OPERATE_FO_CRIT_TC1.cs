/*
 * Runs a foreign-object heating check for extended power profile devices: the operator moves a
 * foreign object over a TPR#7 coil while the tester tracks temperature channels. ExecuteTestcase
 * prompts the operator and calls Run_5_4_3_5_CRIT with a limit of 60. That method starts a
 * capture, configures coil and power offset, waits while tracking peak temperature, and sets the
 * case result. When the wait returns true it prompts again and calls itself, up to 10 retries.
 * ValidateTest only renames the last signal capture to the most recent run's name.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
 

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1
    /// </summary>
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// icount numbers runs and forms the service name TestId plus icount; RetryCount caps
        /// repeated runs; iFWmsgCount stays 0 here. Neither counter is reset, so both keep growing
        /// if ExecuteTestcase runs again on the same instance.
        /// </summary>
        int iFWmsgCount = 0, icount=0,RetryCount=0;
        /// <summary>
        /// Id of the test which you are using. 
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }
        public bool ExecuteTestcase()
        {
            bool b = false;
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                int imsgcount1 = 0;
                // The thermomux prompt appears for every EPP device, before the selection check.
                WebUIMessageReply msg = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    CoilType CoilType = CoilType.TPR_7;
                    ObjComm.objTester.ClearPrevTestCase();
                    FWAppObj.FWHost.ShowMessage("place the TPR#7 coil with FO#4pos = Offsetmax to know the critical positon at whcih BSUT enters Power transfer phase then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    FWAppObj.FWHost.ShowMessage("Move FO#4 towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    // 60 is the temperature limit; a peak of 60 or more fails.
                    Run_5_4_3_5_CRIT(testCase.TestResultObject, CoilType, 60);
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return b;

        }


        /// <summary>
        ///  Subtest: Validation Check.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool indexgfert = false;
            try
            {
                // Uses TestId plus icount, the name the last Start_Service call used, so after
                // retries only the final run's capture is renamed.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), this.testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return indexgfert;
        }

        /// <summary>
        /// One element watching control error packets, with received and not-yet-received texts;
        /// passed to the wait in Run_5_4_3_5_CRIT.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement StatusMessage = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.FODFWAssertedMsg);
            StatusMessage.strReceivedExpData = "Tester established Communication with BSUT.";
            StatusMessage.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            status.Add(StatusMessage);// adding status to the list
            return new StatusMessage(status, 1);
        }

        public bool Run_5_4_3_5_CRIT(QITestResult qITestResult, CoilType coiltype, int MaxTemp)
        {
            bool revalue = false;
            List<double> lstmaximumtemp = new List<double>();
            icount++;
            // Four numbered and two F-named temperature channels are requested with the capture.
            List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() { MeasurementChannels.Temperature1, MeasurementChannels.Temperature2, MeasurementChannels.Temperature3, MeasurementChannels.Temperature4, MeasurementChannels.TemperatureF1, MeasurementChannels.TemperatureF2 };
            ObjComm.Start_Service(this.testCase.TestId + icount.ToString(), measurementChannels, true, 495);
            // Without temperature streaming and data both enabled, nothing is configured, the case
            // is NOT_TESTED, and true is returned.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coiltype, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                // Peak tracking is switched on just before the wait and off right after
                // MaxTemperatureValue is read, so the peak covers this run's wait.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = false;
                QIHelper.isFODWithNoLoadRamp = true;
                ObjComm.StartTestCase(31, 5, coiltype, true, false, false);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true);
                // Waits up to the ten-minute delay, passing 600 and the limit; its return value
                // chooses between a retry and a final verdict.
                bool result = ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), 600, MaxTemp);
                double dmeastemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                lstmaximumtemp.Add(dmeastemp);
                ModuleHelper.IsTestcasesavin = false;
                // An over-temperature stop overrides both other outcomes: the flag is reset for
                // later runs and the case fails. lstmaximumtemp is local and holds only this run's
                // value, so its Max equals dmeastemp.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ObjComm.Stop_Service(this.testCase.TestId + icount.ToString());
                    ModuleHelper.fodReachedMaxTemp = false;
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", lstmaximumtemp.Max()));

                    return true;
                }
                if (result)
                {
                    // Example: the wait returns true on the eleventh run, RetryCount becomes 11,
                    // and the case ends NOT_TESTED. Each retry recurses with the same result
                    // object, and the nested call's return value is discarded.
                    RetryCount++;
                    ObjComm.Stop_Service(this.testCase.TestId + icount.ToString());
                    if (RetryCount <= 10)
                    {
                        FWAppObj.FWHost.ShowMessage("place the coil with FO#4pos = Offsetmax ,then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                        FWAppObj.FWHost.ShowMessage("Set offsetmin + 1mm to current position and Move FOD towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                        Run_5_4_3_5_CRIT(qITestResult, coiltype,MaxTemp);
                    }
                    else
                    {
                        qITestResult.UpdateTestDesc("Tester reached maximum retries.");
                        qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                        return revalue;
                    }

                }
                else
                {
                    // The limit is strict: 59.9 passes and 60.0 fails. The description formats the
                    // peak with up to three decimals, e.g. 58.25 stays 58.25.
                    if (dmeastemp < MaxTemp)
                        qITestResult.UpdateTestResult(TestResult.PASS);
                    else
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("FO's Max temperature is :" + dmeastemp.ToString("##.###") + " °C, Spec Limit is [ <" + MaxTemp+" °C]");
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Max Temperature", "", dmeastemp.ToString(), Measurement_Unit.C, "None"));
                    ObjComm.Stop_Service(this.testCase.TestId + icount.ToString());

                }

            }
            else
            {
                revalue = true;
                ObjComm.Stop_Service(this.testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            // False on the pass, fail and retry paths; true only when temperature data was
            // unavailable.
            return revalue;
        }
    }
}
