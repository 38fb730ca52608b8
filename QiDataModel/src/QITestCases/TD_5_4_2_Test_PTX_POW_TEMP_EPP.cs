/*
 * Runs and grades the heated power-transfer check for EPP-profile devices on the
 * Primary_EPP_Coil_GB coil, scoring only rectified voltage and surface temperature.
 * ExecuteTestcase proceeds only when QIHelper._dutProfile is EPPProfile; otherwise it records PASS
 * with a not-applicable description. When it proceeds, it reads an ambient baseline, starts the
 * service and tracks a single communication-established status during the thermal wait. It then
 * stores the capture and the peak temperature in TMax. ValidateTest runs afterwards on that
 * capture and TMax, and shares the static ModuleHelper flags with execution.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Sub Test Operation Heating Stage GB 
    /// </summary>
    public class TD_5_4_2_Test_PTX_POW_TEMP_EPP : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        DialogResult dialog = DialogResult.Cancel;
        /// <summary>
        /// Peak temperature from MaxTemperatureValue after a run that was not force-stopped; it
        /// stays 0 otherwise and is compared with the validation-time ambient.
        /// </summary>
        double TMax = 0;
        public TD_5_4_2_Test_PTX_POW_TEMP_EPP()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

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

        /// <summary>
        /// Runs the power transfer with temperature monitoring 
        /// </summary>
        /// <returns>Test is pass / fail</returns>
        public bool ExecuteTestcase()
        {
            // Never set to true, so the method returns false on every path; the outcome lives in
            // TestResultObject.
            bool blnTestStatus = false;
            // Other profiles get PASS below, and ValidateTest's final branch leaves that PASS in
            // place because no capture exists.
            if (QIHelper._dutProfile == DutProfile.EPPProfile)
            {
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour before the test run, Click ok after completing of 1 hour or click Cancel to skip this test case. \nMake sure Ambient temperature is in limits of [22deg ~ 25 deg]",
                                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (dialog == DialogResult.OK)
                {
                    // There is no try block here, so an exception from the calls below leaves
                    // ExecuteTestcase before Stop_Service runs.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        List<MeasurementChannels> lstchannels =
                            new List<MeasurementChannels>() { MeasurementChannels.Channel0,
                                MeasurementChannels.Channel1,
                                MeasurementChannels.Channel2,
                                MeasurementChannels.Channel3,
                                MeasurementChannels.ThermoMux,
                                MeasurementChannels.Eload };

                        CoilType communicatingprimarycoil = CoilType.Primary_EPP_Coil_GB;


                        // If temperature data is off, this tries the thermo mux; a mux that stays
                        // off skips the run, and no capture is added.
                        if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                            ObjComm.objTester.ConfigureThermoMux(true);

                        if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            // Blocks 2 s before the first read; reading 0 is the ambient baseline,
                            // or -1 when nothing comes back.
                            System.Threading.Thread.Sleep(2000);
                            List<float> temp = ObjComm.objTester.GetCurrentTempValues();
                            if (temp.Count > 0)
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = temp[0];
                            else
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = -1;

                            double ambtemp = FWAppObj.FWHost.RTDataManager.AmbTemperatureValue;
                            ObjComm.Start_Service(testCase.TestId, lstchannels);
                            // Case 28 with the EPP profile on the GB coil plus an extra true
                            // argument. The eLoad interaction names coil A1, and the stop action
                            // follows with no wait in between.
                            ObjComm.StartTestCase(28, (int)DutProfile.EPPProfile, communicatingprimarycoil, true);
                            ObjComm.Pol_UserInteractions(TestAction.eLoad, CoilType.Primary_BPP_Coil_A1);
                            // Max-temperature tracking covers only the span up to the end of the
                            // thermal wait.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                            ObjComm.Pol_UserInteractions(TestAction.Stop_And_GotoNextState, communicatingprimarycoil);
                            // Tracks just the one status step from AddStatusMsgs_A, with
                            // _1_Hour_30_Minutes_Delay as the timing parameter.
                            ObjComm.waitforvalidMsgsThermalTest(10, ObjComm.QITimingParameters._1_Hour_30_Minutes_Delay, 0, AddStatusMsgs_A());
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                            // When the static flag is set, the result is FAIL here, and
                            // ValidateTest only clears it without grading.
                            if (ModuleHelper.fodReachedMaxTemp)
                            {
                                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                                testCase.TestResultObject.UpdateTestDesc("Tester force stopped the testcase, Temperature difference between Coil and Ambient crossed 12°C");
                            }
                            else
                            {
                                double temp2 = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                                TMax = temp2;
                                if (ModuleHelper.IsSkip_testCase)
                                {
                                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                                }
                            }
                            // Added for force-stopped, skipped and completed runs alike; labelled
                            // Test_24 with the GB coil.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_24, communicatingprimarycoil));
                        }

                        // Runs for every selected EPP run after OK, whether or not the thermo mux
                        // came up.
                        ObjComm.Stop_Service(testCase.TestId);

                    }
                }
            }
            else
            {
                // Writes through the testObj field, the same object the testCase property returns.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.");
            }
            return blnTestStatus;
        }

        /// <summary>
        /// Validation
        /// </summary>
        /// <returns>Test is pass / fail</returns>
        public bool ValidateTest()
        {
            bool blnTestStatus = false;

            // Manual mode grades nothing and keeps the execution result.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestObj = testCase.TestResultObject;
                    if (qITestObj.TestResult == TestResult.SKIPPED)
                    {
                        // SKIPPED becomes Exceptions by direct assignment.
                        qITestObj.TestResult = TestResult.Exceptions;
                    }
                    else if (ModuleHelper.fodReachedMaxTemp)
                    {
                        // The result is already FAIL; clearing the static flag lets the next test
                        // case start with it clear.
                        ModuleHelper.fodReachedMaxTemp = false;
                    }
                    else
                    {
                        ValidateTest(qITestObj, qIvalidationhelpers[0]);
                    }
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return blnTestStatus;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnTestStatus = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> lstmessages = qIvalidationhelper.qIMsgs;
                    List<AssersionMsg> FWmessages = qIvalidationhelper.FWassersionMsgs;

                    //PowerTransfer Phases
                    List<QIPhaseControl> lstvalidationphases = qIvalidationhelper.QIPhaseControl.FindAll(x =>
                            x.PhaseType == TeldeVio.Phase_Type.PowerTansfer);

                    QIPhaseControl qIPhaseControl = null;

                    //At least one Power Transfer phase lasting 3360 s or more
                    if (lstvalidationphases != null)
                    {
                        foreach (var item in lstvalidationphases)
                        {
                            // Span from the first message start to the last message stop. For
                            // example, 200 to 3600 gives 3400, which meets 3360; Last() and
                            // First() throw on an empty phase, which ends in the catch below.
                            var time = (item.qIMsgs.Last().dStopTime - item.qIMsgs.First().dStartTime);
                            if (time >= 3360)
                            { 
                                qIPhaseControl = item;
                                break;
                            }
                        }
                    }

                    if (qIPhaseControl != null)
                    {
                        //1) V(r) of DC signal
                        QITestResult test = new QITestResult("5.4.2 : Measure V(r) of DC signal", 1);
                        // A category-one control error message is required before the voltage is
                        // judged.
                        QIMsg CE1msg = ObjComm.objhelper.GetQImessage(lstmessages, true, MsgType.ControlError, MsgCategory.One);
                        if (CE1msg != null)
                        {
                            // Passes only inside [4.1, 4.3] inclusive; for example, 4.35 gives
                            // NOT_EXECUTED rather than FAIL.
                            double avgVr = ObjComm.objhelper.VerifyRectifiedVoltage(lstmessages, 4.2, 0.1);

                            if (avgVr < 4.1 || avgVr > 4.3)
                            {
                                test.UpdateTestResult(TestResult.NOT_EXECUTED);
                                test.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [4.1 ~ 4.2V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(avgVr));
                            }
                            else
                            {
                                test.UpdateTestResult(TestResult.PASS);
                                test.UpdateTestDesc("TPR regulated Rectified voltage Vr");
                            }

                            // The voltage sub-result is tied to the control error message's packet
                            // index and its start and stop times, and the averaged V(r) is
                            // recorded as a measurement.
                            ModuleHelper.Map_TestResult_Index_Timing(test, CE1msg.GlobalPktIndex, CE1msg.dStartTime, CE1msg.dStopTime);                            
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("V(r)", (CE1msg.dStartTime).ToString(), avgVr.ToString(), Measurement_Unit.Volts));
                        }
                        else
                        {
                            test.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test.UpdateTestDesc("TPR Failed to establish communicaiton with BSUT, missing Control error Messages. verify setup and try again.");
                        }


                        qITest.AddTest(test);

                        //5) GetMaxTemperature
                        QITestResult test7 = new QITestResult("5.4.2: Record Surface temperature", 5);
                        // Takes a fresh reading at validation time; index 0 is the ambient used
                        // for grading.
                        ObjComm.objTester.ConfigureThermoMux(true);
                        List<float> temp = ObjComm.objTester.GetCurrentTemperature();
                        // Fewer than two readings make this indexing throw; the catch then logs it
                        // and no surface-temperature sub-result is added, while the voltage
                        // sub-result already added stays.
                        double ambtemp = temp[0];
                        double coiltemp = temp[1];
                        // Ambient outside [22, 25] inclusive gives NOT_EXECUTED, but both
                        // temperatures are still described.
                        if (ambtemp >= 22 && ambtemp <= 25)
                        {
                            // PASS needs a rise under 12: TMax 30 with ambient 22 gives 8 and
                            // passes, while TMax 34 gives exactly 12 and fails.
                            if (Math.Abs(TMax  - ambtemp) < 12)
                            {
                                test7.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                test7.UpdateTestResult(TestResult.FAIL);
                            }                            
                            // "##.##" prints at most two decimals, so 24.5 shows as 24.5.
                            test7.UpdateTestDesc("Measured Ambient temperature is  :" + ambtemp.ToString("##.##") + " deg.");                            
                            test7.UpdateTestDesc("Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.");
                        }
                        else
                        {
                            test7.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test7.UpdateTestDesc("Ambient temperature is not in limits [22deg ~ 25 deg].please make the setup with Ambient temperature 22~25 degs.");
                            test7.UpdateTestDesc("Measured Ambient temperature is  :" + ambtemp.ToString("##.##") + " deg.");
                            test7.UpdateTestDesc("Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.");
                        }                       
                        // Ambient is recorded whichever range branch ran, with an empty time
                        // field.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Ambient temperature", "", (ambtemp).ToString(), Measurement_Unit.DegreesC));
                        
                        qITest.AddTest(test7);

                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.NOT_EXECUTED);
                        qITest.UpdateTestDesc("BSUT failed to maintain Power Trasnfer phase for 1 hour, verify setup and re-run");
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.NOT_EXECUTED);
                    qITest.UpdateTestDesc("Tester unable to run the test case, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged with the test id; the parent result is not changed
                // here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " ValidateTest()" + ex);
            }

            return blnTestStatus;
        }
        /// <summary>
        /// Builds a single communication-established step, with count 1 passed to StatusMessage to
        /// match it.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusmessageelement = new List<StatusMessageElement>();
            StatusMessageElement e1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Type1ControlError_CommunicationsEstablished);
            e1.strReceivedExpData = "Tester established Communication with BSUT.";
            e1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmessageelement.Add(e1);
            return new StatusMessage(statusmessageelement, 1);
        }
    }
}
