/*
 * Runs an EPP-only critical-position FOD test: the operator moves a foreign object from its
 * maximum offset toward the MP3 coil centre while the peak temperature is checked against 60 °C.
 * ExecuteTestcase shows the placement prompts and calls Run_5_4_3_5_CRIT. Each call to
 * Run_5_4_3_5_CRIT opens its capture under the test id plus an incrementing counter. It waits up
 * to a 10-minute delay, and then either fails on a forced over-temperature stop, or retries with
 * new prompts when the wait reports true, or grades the peak. Retries recurse, are capped at ten,
 * and share the icount and RetryCount fields across calls. ValidateTest renames the latest capture
 * back to the plain test id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroTra;
using TeldeVio;
using AppFrameWork;


namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1a : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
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
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;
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
        int iFWmsgCount = 0;
        /// <summary>
        /// Incremented at the start of every Run_5_4_3_5_CRIT call, so successive attempts use ids
        /// ending in 1, 2, 3 and so on; ValidateTest reads its latest value.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Counts wait results that came back true; it is not reset in this class, so it adds up
        /// over every run of this instance.
        /// </summary>
        int RetryCount = 0;
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FO_CRIT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool status = false;
            // Other profiles are recorded as PASS with an explanation, and nothing is measured.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                int messageCount = 0;
                WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    CoilType coilType = CoilType.TPR_MP3;
                    // Clears the tester before the first placement prompts; retries repeat the
                    // prompts inside Run_5_4_3_5_CRIT instead.
                    ObjComm.objTester.ClearPrevTestCase();
                    FWAppObj.FWHost.ShowMessage("place the TPR#MP3 coil with FO#4pos = Offsetmax to know the critical positon at whcih BSUT enters Power transfer phase then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                    FWAppObj.FWHost.ShowMessage("Move FO#4 towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                    Run_5_4_3_5_CRIT(testCase.TestResultObject, coilType, 60);
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return status;
        }

        public bool ValidateTest()
        {
            bool status = false;
            try
            {
               
                // Renames the capture saved under TestId plus the latest icount to TestId; any
                // exception is written to the debug log, and status stays false.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
          
            }
            catch (Exception xc) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, testCase.TestId + " -> ValidateTest()" + xc); }
            return status;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> tempList = new List<StatusMessageElement>{ };
            StatusMessageElement msgElement;
            msgElement = new StatusMessageElement(MsgType.ControlErrorMessages, false, 1, MsgDecodedEnum.ID, null);
            msgElement.strReceivedExpData = "Tester established Communication with BSUT.";
            msgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            tempList.Add(msgElement);
           
            return new StatusMessage(tempList, 1);
        }

        public bool Run_5_4_3_5_CRIT(QITestResult qITestResult, CoilType coiltype, int MaxTemp)
        {
            bool failTestcase = false;
            // Runs before Start_Service so that each attempt, including recursive ones, opens and
            // stops its own uniquely named capture.
            icount = icount+1;
            // Holds only this call's reading, so ITempValue.Max() below equals Results_Temp.
            List<Double> ITempValue = new List<Double>();
            List<MeasurementChannels> ITCSignalParams = new List<MeasurementChannels>(){
            MeasurementChannels.BSU_V, MeasurementChannels.BSU_I, MeasurementChannels.PowerTransfer, MeasurementChannels.BSUT_Internal_Temperature, MeasurementChannels.FODChannel1,MeasurementChannels.FODChannel2};
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), ITCSignalParams, true,495);

            // If temperature streaming or data is off, the service is stopped, the result becomes
            // NA and true is returned.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coiltype, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = false;
                QIHelper.isFODWithNoLoadRamp = true;
                // Unlike the reactive tests, this one passes 5 as the second argument.
                ObjComm.StartTestCase(31, 5, coiltype, true);
                if (ModuleHelper.PotentialPowerValue > 10)
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
                else
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                // Waits with the 10-minute delay, 600 and the limit; the result decides between
                // the retry path and grading.
                bool msgStatus = ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(),600,MaxTemp);
 
                // The peak is read before tracking is switched off, covering the whole wait.
                double Results_Temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                ITempValue.Add(Results_Temp);
                ModuleHelper.IsTestcasesavin = false;
                // Checked before msgStatus, so a forced over-temperature stop is a FAIL even when
                // the wait returned true. The shared flag is cleared so that later checks start
                // from false.
                if (ModuleHelper.fodReachedMaxTemp)
                {                    
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    ModuleHelper.fodReachedMaxTemp = false;
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + ITempValue.Max() + "°C)");
                    return true;

                }
                // A true wait result stops this capture and, within the retry limit, asks the
                // operator to reposition and runs again.
                if (msgStatus)
                {
                    RetryCount++;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    // RetryCount values 1 to 10 recurse; the eleventh true result ends with NA.
                    // Because the counter is never reset, attempts from earlier runs count toward
                    // the ten.
                    if (RetryCount <= 10)
                    {
                        FWAppObj.FWHost.ShowMessage("place the coil with FO#4pos = Offsetmax ,then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                        FWAppObj.FWHost.ShowMessage("Set offsetmin + 1mm to current position and Move FOD towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                        // The nested call opens a fresh capture with icount plus one and writes to
                        // the same result object. Its return value is not used, and this call then
                        // returns false.
                        Run_5_4_3_5_CRIT(qITestResult, coiltype, MaxTemp);
                    }
                    else
                    {
                        qITestResult.UpdateTestDesc("Tester reached maximum retries.");
                        qITestResult.UpdateTestResult(TestResult.NA);
                        return failTestcase;
                    }  
                }
                else
                {
                    // Strict comparison against 60: a peak of 60.0 fails, 59.9 passes.
                    if (Results_Temp < MaxTemp)
                        qITestResult.UpdateTestResult(TestResult.PASS);
                    else
                        qITestResult.UpdateTestResult(TestResult.FAIL);

                    // Records the unrounded peak as "Max Temperature".
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Max Temperature", "", Results_Temp.ToString(), Measurement_Unit.Degree_Celsius, "None"));
                    qITestResult.UpdateTestDesc("FO's Max temperature is :" + Results_Temp.ToString("##.###") + " °C, Spec Limit is [ <" + MaxTemp + " °C]");
                    // The service is stopped after the result and measurement are recorded, using
                    // this attempt's id.
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                }
            }
            else
            {
                // Reached only when thermomux data is unavailable for this attempt.
                failTestcase = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.NA);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }

            return failTestcase;
        }
    }
}
