/*
 * Runs an operator-guided heating test with a foreign object on the tester, then checks the FOD
 * threshold values found in captured packets. ExecuteTestcase turns on temperature data, prompts
 * the operator and calls RunFOD. RunFOD calls RunFODtestCase in a loop. Each pass records the peak
 * temperature, the elapsed time and the load current at which power was cut, and a pass that ends
 * early is repeated with a lower maximum load. The captured messages are saved as a
 * QIvalidationhelper. ValidateTest later reads that first helper to grade the ReceivedPower
 * packets of the negotiation phase.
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
    /// Test case driven through the iTestCase members. The test data (testCase) must be assigned
    /// before ExecuteTestcase or ValidateTest runs, because both read it without a null check.
    /// </summary>
    public class TD_10_2_4_MP_TX_PREF_MOD_MP_TC3a : iTestCase
    {

        /// <summary>
        /// Shared tester communication object used for every prompt, configuration call, stream
        /// service and message list in this class.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one QIvalidationhelper per completed run of ExecuteTestcase. ValidateTest reads
        /// only the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on each RunFODtestCase call and appended to the test id, so every attempt
        /// starts and stops a stream service under its own name, such as TestId1, then TestId2.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed to waitforvalidMsgsFOD and reset to zero in the constructor and in
        /// ExecuteTestcase. Nothing in this class changes it otherwise.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each attempt, appended by RunFODtestCase and never cleared. RunFOD
        /// grades the largest value across all attempts on this instance.
        /// </summary>
        List<double> itempvalues = new List<double>();
        public TD_10_2_4_MP_TX_PREF_MOD_MP_TC3a()
        {

            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region Public Interface

        /******************************************
        * Property names : public TestCaseDetails testCase, public QI_TesterCommCfg ObjComm
        * return type : N/A
        * usage : define getters and setters for Test case Data and Instrument Communication object
        * ***************************************/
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

        /*************************************************************
        * method : ExecuteTestcase
        * input param : None
        * return type : bool - TRUE if successful, FALSE  if fails
        * usage : Function which execute all necessary steps needed for testcase execution.
        * **************************************************************/
        public bool ExecuteTestcase()
        {
            // Nothing in this method sets this to true, so it returns false whatever the grading
            // outcome. The verdict goes into TestResultObject instead.
            bool isSuccessful = false;
            iFWmsgCount = 0;

            //60 degree   Run FOD test case with Maximum current set to 1A
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            // The answer to this first prompt is overwritten below before anyone reads it. Only
            // the second prompt decides whether the run starts.
            DialogResult res = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            if (testCase.TestResultObject.m_IsSelected)
            {
                res = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#MP3 coil and RFO#1 then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                if (res == DialogResult.OK)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // Captures the updated message list after RunFOD returns, whatever verdict it
                    // recorded. ValidateTest depends on this entry existing.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP_A1));
                }
            }
            // Turned off on every path out of the method, including when the test is not selected.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return isSuccessful;

        }

        /// <summary>
        /// Repeats RunFODtestCase until a verdict is written to qITestResult. It always returns
        /// false, and the PASS, FAIL or INCOMPLETE outcome lives in qITestResult.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool flag = false;
            try
            {
                while (true)
                {
                    double testDuration = 0, detachCurrent = 0;
                    // A false result means RunFODtestCase found no temperature stream. That ends
                    // the loop as INCOMPLETE below.
                    if (RunFODtestCase(dmaxcurrent_mA, out testDuration, out detachCurrent))
                    {
                        // A forced stop is checked first, so it marks the test INCOMPLETE even
                        // after a full measurement.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc($"unable to run complete Test case.", -1);
                            return false;
                        }
                        // A skip leaves the loop without writing any result.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        else if (testDuration > 0 && testDuration < 550)     //Power was removed before the full test duration elapsed
                        {
                            // This branch handles power that was cut before 550, meaning the
                            // tester stopped early. Above 400 mA the operator must cool the FOD,
                            // and OK continues while Cancel aborts. At 400 mA or below, no prompt
                            // is shown and the run goes straight on.
                            DialogResult dialogRes = DialogResult.None;
                            if (detachCurrent > 400)
                                dialogRes = CoolDownFOD(detachCurrent);
                            else
                                dialogRes = DialogResult.OK;
                            if (dialogRes == DialogResult.OK)
                            {
                                if (detachCurrent < 400)
                                {
                                    // At or below 400 mA no retry follows. Because RunFODtestCase
                                    // adds a value on every successful pass, the list is not empty
                                    // here.
                                    double mx = itempvalues.Max();
                                    if (mx < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :{(mx).ToString("##.###")} °C, Spec Limit is [ <{maxtemp} °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :{(mx).ToString("##.###")} °C , Spec Limit is [ <{maxtemp} °C]", -1);
                                    }
                                    return flag;
                                }
                                else
                                {
                                    // Retries with a limit 50 below the detach current. For
                                    // example, a detach at 700 mA gives 650, which is still at
                                    // least 400, so the loop runs again. A detach at 420 mA gives
                                    // 370, so the test is graded instead.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    // At 400 mA or above, control falls out of both ifs and the
                                    // while loop starts another attempt with the lowered
                                    // dmaxcurrent_mA.
                                    if (dmaxcurrent_mA < 400)
                                    {
                                        double mx = itempvalues.Max();
                                        if (mx < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :{(mx).ToString("##.###")} °C, Spec Limit is [ <{maxtemp} °C]", -1);
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :{(mx).ToString("##.###")} °C , Spec Limit is [ <{maxtemp} °C]", -1);
                                        }
                                        return flag;
                                    }
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                                qITestResult.UpdateTestDesc($"Test aborted !", -1);
                                return flag;
                            }
                        }
                        else
                        {
                            // This branch covers a duration of zero or less, or 550 and above. The
                            // comparison uses the fixed value 60 here, while maxtemp is used only
                            // in the description text.
                            double mx = itempvalues.Max();
                            if (mx < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :{(mx).ToString("##.###")} °C, Spec Limit is [ <{maxtemp} °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :{(mx).ToString("##.###")} °C , Spec Limit is [ <{maxtemp} °C]", -1);
                            }
                            return flag;
                        }
                    }
                    else
                    {
                        // Breaks instead of returning, so control reaches the final return false.
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc($"Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception from the hardware calls, or from Max, ends the run as INCOMPLETE
                // rather than reaching the caller.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALL_DEBUG_AND_ERROR, $"{testCase.TestId} -> ValidateTest(){ex}");
                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                qITestResult.UpdateTestDesc($"unable to run complete Test case.", -1);
            }
            return flag;
        }


        /// <summary>
        /// Performs one powered attempt. It returns true only if the temperature stream was active,
        /// and reports how long power lasted and the load current at the cut-off point. A
        /// detachCurrent of -1 means the last load assertion reached its maximum value.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool flag = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            List<MeasurementChannels> channel = new List<MeasurementChannels>()
                { MeasurementChannels.CURRENT_A,MeasurementChannels.VOLTAGE_V,MeasurementChannels.POWER_W,MeasurementChannels.TEMPERATURE_TEMP0,MeasurementChannels.FREQUENCY_Hz,MeasurementChannels.DCRCLOAD_OHMS};
            // The data manager is reset before the service starts, so the temperature maximum read
            // later covers only this attempt.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The service name includes icount, and Stop_Service at the end uses the same name to
            // stop it.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), channel, true, 495);
            // If no temperature stream came up, the hardware sequence is skipped and false is
            // returned, which RunFOD records as INCOMPLETE.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {

                flag = true;


                #region  Run the coil with FOD and capture the maximum temperature value

                // The coil must be off the base station while the tester is cleared and
                // configured. It is placed back, with the FOD, only after StartTestCase_V_1_3 is
                // called.
                DialogResult res = FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // The short sleeps give the tester time between clearing, coil selection and the
                // later configuration calls.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.V1_3_RC3_PRC);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                // The maximum load is the only setting that changes between attempts, since RunFOD
                // lowers it on each retry.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                ObjComm.objTester.ConfigureMinimumLoad(50);
                // Peak temperature tracking is on only for the window between here and
                // waitforvalidMsgsFOD returning, so MaxTemperatureValue covers just the powered
                // period.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.V1_3_RC3_PRC, SectionID.FOD, false, true);
                res = FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // Blocks until the FOD message wait ends, using the 550 limit that the duration
                // checks here and in RunFOD also use.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                // The peak is stored in itempvalues before the message analysis, so RunFOD always
                // has a value to grade once this method returns true.
                double mx = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(mx);
                #endregion

                // Find returns the first matching entry in each case, or null. Which of the two is
                // present decides how the duration and the detach current are derived.
                var qiproxyPRCModeEnabled = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TEST_FOD_NON_COMPLIANCE_PRC);
                var qiproxyAnalgFailure = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TEST_FOD);
                if (qiproxyPRCModeEnabled != null && qiproxyAnalgFailure != null)
                {
                    // When both entries exist, the duration is the start time of the first entry
                    // minus the stop time of the second.
                    TestDuration = (qiproxyPRCModeEnabled.dStartTime - qiproxyAnalgFailure.dStopTime);
                    // Scans backward from the entry just before the first entry's iMsgInd and
                    // stops at index 1, so index 0 is never checked. If no ELOAD_ASSERTION is
                    // found, detachCurrent stays 0.
                    for (int ii = (qiproxyPRCModeEnabled.iMsgInd - 1); ii > 0; ii--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[ii].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[ii].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without both entries, the current defaults to the configured maximum. This
                    // is above 400 when the run started at 1000 mA.
                    detachCurrent = dmaxcurrent_mA;
                    if (qiproxyAnalgFailure != null)
                    {
                        // Measures from the start of the FOD entry to the stop time of the last
                        // captured message. Last throws if AllQImsgs is empty.
                        TestDuration = (ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - qiproxyAnalgFailure.dStartTime);
                        bool VparamBeyondRange = false;
                        // Takes the most recent ELOAD_ASSERTION, searching from the end down to
                        // index 1. Its eloadMode decides whether the maximum value was reached.
                        for (int ii = (ObjComm.m_StrmSrv.FWAserMsgList.Count - 1); ii > 0; ii--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[ii].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[ii].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[ii].eloadMode == EloadMode.MaxValueReached)
                                    VparamBeyondRange = true;
                                else
                                    VparamBeyondRange = false;
                                break;
                            }
                        }
                        // If the maximum was reached, detachCurrent becomes -1, which RunFOD
                        // treats as below 400 so it grades without a retry. Setting the local
                        // dmaxcurrent_mA to -1 only forces the wait below.
                        if (VparamBeyondRange)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
                // When the load limit is below 400, the method pads the run to the full 550 before
                // returning. For example, a duration of 200 gives 350, passed as 350000 to
                // WaitFor.
                if (dmaxcurrent_mA < 400 & flag)
                {
                    if (TestDuration < 550)
                    {
                        int temptimeduration = 550 - (int)TestDuration;
                        ObjComm.WaitFor(temptimeduration * 1000, null, true, 0, null, false);
                    }

                }

            }
            else
            {
                // Without a temperature stream, only the detach current is set, and the duration
                // stays 0.
                detachCurrent = dmaxcurrent_mA;
                flag = false;
            }
            // The service is stopped on both branches. An exception thrown earlier would skip this
            // call.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return flag;
        }


        #endregion

        #region private Methods

        /// <summary>
        /// Shows an OK or Cancel prompt with the cut-off current while the FOD cools, and returns
        /// the answer unchanged to RunFOD.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dialog = DialogResult.Cancel;
            // ExecuteTestcase keeps TemperatureDataEnabled true during RunFOD, so from there the
            // thermomux is closed here. The channel 1 and 2 setup below runs only when that flag
            // is false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });
            // The current is formatted with at least one integer digit and up to three decimals,
            // so 512.5 shows as 512.5.
            dialog = ObjComm.ShowMessageFODTestCases($"Power Transmitter removed Power Signal at {cutOffCurrent.ToString("#0.###")} mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            ObjComm.objTester.CloseThermoMux();
            return dialog;
        }


        /****************************************
       * method : ValidateTest
       * input param : None
       * return type : bool
       * usage : Calls ValidateTest function with QiValidationhelper object set to default ComplianceSubTest.NONE instance: qivalidationhelpers[0] and Qi test result object passed from testCase instance test case
       ***************************************/
        public bool ValidateTest()
        {
            bool flag = false;
            try
            {
                // Throws, and logs below, when no helper has been added yet, such as when
                // ExecuteTestcase never reached RunFOD.
                ValidateTest(_qivalidation[0], testCase.TestResultObject);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ALL_DEBUG_AND_ERROR, $"{testCase.TestId} -> ValidateTest(){ex}");
            }
            return flag;
        }
        /*************************************************************
         * method : ValidateTest
         * input param : QIvalidationhelper , QITestResult
         * return type : bool
         * usage : Function to validate the FOD data packets sent by the tester
         * **************************************************************/
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            // Never set, so the method returns false. The verdict is carried by the subtest added
            // to itest.
            bool isSuccessful = false;
            // The message count always comes from the first stored helper, while the phase data
            // comes from the qIvalidationhelper argument. The two are the same only when index 0
            // is passed, as the overload without arguments does.
            List<QIMsg> qIMsgsList = qIvalidationhelpers[0].qIMsgs;
            QITestResult subtest = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams list = new QIProtocolTimeParams();

            // The subtest is added to itest on every path, whether the messages are present or
            // missing.
            if (qIMsgsList.Count > 0)     ////  captures nearly all FSK packets 
            {
                // Only ReceivedPower packets inside the negotiation phase are graded.
                QIPhaseControl qiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (qiphase != null)
                {
                    List<QIMsg> qIMsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphase.qIMsgs, MsgType.ReceivedPower);
                    if (qIMsg.Count > 0)
                    {
                        foreach (QIMsg qIMsgsbase in qIMsg)
                        {
                            QIMsgElement QIMsgFOD_toggle = ObjComm.objhelper.GetQIdecodedElement(qIMsgsbase.iMsgElements, MsgDecodedEnum.FOD_Toggle);
                            QIMsgElement QIMsgFODQualityValue;
                            double? dresult;
                            // A packet whose FOD_Toggle element is missing matches neither 0 nor
                            // 1, so it is skipped. The null-conditional comparison is false for a
                            // null element.
                            if (QIMsgFOD_toggle?.DecodedVal == 0)
                            {
                                QIMsgFODQualityValue = ObjComm.objhelper.GetQIdecodedElement(qIMsgsbase.iMsgElements, MsgDecodedEnum.ReceivedPowerFODThreshold);
                                dresult = QIMsgFODQualityValue?.DecodedVal;

                                // A toggle of 0 expects the quality factor lowered by 10 percent,
                                // so a Quality_factor of 100 expects 90. A missing threshold
                                // element makes dresult null, which is treated as a mismatch and
                                // recorded as INCOMPLETE rather than FAIL.
                                if (!(dresult == list.Quality_factor - ((list.Quality_factor) * 10 / 100)))
                                    subtest.UpdateTestResult(TestResult.INCOMPLETE);
                                else
                                    subtest.UpdateTestResult(TestResult.PASS);
                                subtest.UpdateTestDesc($"Tester set FOD/QF value to {QIMsgFODQualityValue?.DecodedVal.ToString("#0.##")}", -1);
                            }
                            else if (QIMsgFOD_toggle?.DecodedVal == 1)
                            {
                                QIMsgFODQualityValue = ObjComm.objhelper.GetQIdecodedElement(qIMsgsbase.iMsgElements, MsgDecodedEnum.ReceivedPowerFODThreshold);
                                dresult = QIMsgFODQualityValue?.DecodedVal;
                                // A toggle of 1 expects the quality factor raised by 2 percent, so
                                // a Quality_factor of 100 expects 102. Each packet updates the
                                // same subtest with its own result and description.
                                if (!(dresult == list.Quality_factor + ((list.Quality_factor) * 2 / 100)))
                                    subtest.UpdateTestResult(TestResult.INCOMPLETE);
                                else
                                    subtest.UpdateTestResult(TestResult.PASS);
                                subtest.UpdateTestDesc($"Tester set FOD/RF value to {QIMsgFODQualityValue?.DecodedVal.ToString("#0.##")}", -1);
                            }
                        }
                    }
                    else
                    {
                        subtest.UpdateTestResult(TestResult.INCOMPLETE);
                        subtest.UpdateTestDesc($"Tester failed to send FOD packets, verify setup and re-run", -1);
                    }
                }
                else
                {
                    subtest.UpdateTestResult(TestResult.INCOMPLETE);
                    subtest.UpdateTestDesc($"BSUT couldnot enter into Negotiation Phase, verify setup and re-run", -1);
                }
                // Added once, after all packets have updated the subtest.
                itest.AddTest(subtest);
            }
            else
            {
                subtest.UpdateTestResult(TestResult.INCOMPLETE);
                subtest.UpdateTestDesc($"Could not capture complete messages, verify setup and re-run", -1);
                itest.AddTest(subtest);
            }
            return isSuccessful;
        }

        #endregion
    }
}
