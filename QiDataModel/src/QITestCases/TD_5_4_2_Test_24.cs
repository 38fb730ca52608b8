/*
 * Runs and then grades a long heated power-transfer run on the Primary_BPP_Coil_GA coil, with
 * three load steps. ExecuteTestcase asks the operator to confirm warm-up and reads an ambient
 * baseline. It then starts the tester service and calls waitforvalidMsgsThermalTest with the
 * status steps from AddStatusMsgs_A. Afterwards it stores the captured messages as a
 * QIvalidationhelper and the peak temperature in TMax. ValidateTest must run after that: it uses
 * the capture and TMax, requires a long enough PowerTransfer phase, then scores rectified voltage,
 * each load step and the coil-to-ambient rise. The static ModuleHelper flags fodReachedMaxTemp and
 * IsSkip_testCase carry outcomes from execution into validation.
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
    /// Sub Test Operation Heating Stage GA 
    /// </summary>
    public class TD_5_4_2_Test_24 : iTestCase
    {
        /// <summary>
        /// Tester communication object fetched once in the constructor; every tester call, the
        /// helper checks and the measurement list go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures added by ExecuteTestcase; ValidateTest grades only element 0, and an empty list
        /// makes automatic validation report NOT_EXECUTED.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Operator answer to the warm-up prompt; anything but OK skips the run and adds no
        /// capture.
        /// </summary>
        DialogResult dialog = DialogResult.Cancel;
        /// <summary>
        /// Peak temperature copied from RTDataManager.MaxTemperatureValue after a run that was not
        /// force-stopped; it stays 0 otherwise. The surface-temperature check compares it with the
        /// ambient reading taken during validation.
        /// </summary>
        double TMax = 0;
        /// <summary>
        /// Starts with an empty capture list, so ValidateTest can read Count even when execution
        /// was cancelled.
        /// </summary>
        public TD_5_4_2_Test_24()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, since both dereference its
        /// TestResultObject.
        /// </summary>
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
        /// <summary>
        /// The detailed ValidateTest overload checks this list's Count, not the helper passed to
        /// it.
        /// </summary>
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
        /// Runs the power transfer with load steps and temperature monitoring
        /// </summary>
        /// <returns>Test is pass / fail</returns>
        public bool ExecuteTestcase()
        {
            // Never set to true, so the method returns false on every path; the outcome lives in
            // testCase.TestResultObject.
            bool blnTestStatus = false;
        
            // Temperature streaming is requested before the prompt, so it is on even when the
            // operator cancels.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour before the test run, Click ok after completing of 1 hour or click Cancel to skip this test case. \nMake sure Ambient temperature is in limits of [22deg ~ 25 deg]",
                                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            // On Cancel nothing is written and no capture is added, so automatic validation later
            // marks NOT_EXECUTED.
            if (dialog == DialogResult.OK)
            {
                // An unselected case skips everything, including Stop_Service.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    try
                    {
                        // Channels recorded by the service; Channel3 and Channel2 are later
                        // averaged as output current and voltage, and ThermoMux supplies
                        // temperatures.
                        List<MeasurementChannels> lstchannels =
                            new List<MeasurementChannels>() { MeasurementChannels.Channel0,
                                MeasurementChannels.Channel1,
                                MeasurementChannels.Channel2,
                                MeasurementChannels.Channel3,
                                MeasurementChannels.ThermoMux,
                                MeasurementChannels.Eload };

                        CoilType communicatingprimarycoil = CoilType.Primary_BPP_Coil_GA;

                        // If temperature data is off, this tries to enable the thermo mux. The
                        // next check decides whether the run proceeds, so a mux that stays off
                        // ends the method with no capture and no result written.
                        if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                            ObjComm.objTester.ConfigureThermoMux(true);

                        if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            // Blocks for 2 s before the first read. Reading 0 becomes the ambient
                            // baseline, and an empty list stores -1 instead.
                            System.Threading.Thread.Sleep(2000);
                            List<float> temp = ObjComm.objTester.GetCurrentTempValues();
                            if (temp.Count > 0)
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = temp[0];
                            else
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = -1;

                            // Copied before the service starts. It is written back after the
                            // start-up calls, so the value logged and kept is the pre-start
                            // reading whatever those calls store meanwhile.
                            double ambtemp = FWAppObj.FWHost.RTDataManager.AmbTemperatureValue;
                            ObjComm.Start_Service(testCase.TestId, lstchannels);
                            // Starts case 28 with the base power profile on the GA coil. The eLoad
                            // interaction names coil A1, while the stop action uses the
                            // communicating coil.
                            ObjComm.StartTestCase(28, (int)DutProfile.Base_Power_Profile, communicatingprimarycoil);
                            ObjComm.Pol_UserInteractions(TestAction.eLoad, CoilType.Primary_BPP_Coil_A1);
                            // Max-temperature tracking stays on only until the thermal wait
                            // returns, so MaxTemperatureValue reflects that window.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                            ObjComm.WaitFor(1000);
                            ObjComm.Pol_UserInteractions(TestAction.Stop_And_GotoNextState, communicatingprimarycoil);
                            FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = ambtemp;
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Ambient Temperature of Thermomux: " + FWAppObj.FWHost.RTDataManager.AmbTemperatureValue);

                            // Tracks the four status steps from AddStatusMsgs_A and passes
                            // _1_Hour_30_Minutes_Delay as the timing parameter.
                            ObjComm.waitforvalidMsgsThermalTest(10, ObjComm.QITimingParameters._1_Hour_30_Minutes_Delay, 0, AddStatusMsgs_A());

                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                            // Static flag set outside this class. When set, the result is FAIL
                            // here, and ValidateTest only clears the flag, so the detailed checks
                            // never run for this capture.
                            if (ModuleHelper.fodReachedMaxTemp)
                            {
                                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                                testCase.TestResultObject.UpdateTestDesc("Tester force stopped the testcase, Temperature difference between Coil and Ambient crossed 12°C");
                            }
                            else
                            {
                                double temp2 = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                                TMax = temp2;
                                // A skip request still adds the capture below; ValidateTest then
                                // turns SKIPPED into Exceptions.
                                if (ModuleHelper.IsSkip_testCase)
                                {
                                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                                }
                            }
                            // Added whether the run was force-stopped, skipped or completed, so
                            // validation sees a helper for every run that got this far; it is
                            // labelled Test_24 with the GA coil.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_24, communicatingprimarycoil));
                        }

                    }
                    catch (Exception)
                    {

                    }
                    // Sits after the try block, so it runs even when an exception was caught and
                    // swallowed above.
                    ObjComm.Stop_Service(testCase.TestId);
                }
             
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

            // In manual mode nothing is graded and the result left by execution stands.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestObj = testCase.TestResultObject;
                    // SKIPPED is replaced by Exceptions through direct assignment rather than
                    // UpdateTestResult.
                    if (qITestObj.TestResult == TestResult.SKIPPED)
                    {
                        qITestObj.TestResult = TestResult.Exceptions;
                    }
                    else if (ModuleHelper.fodReachedMaxTemp)
                    {
                        // The result is already FAIL from execution; clearing the static flag here
                        // lets a later test case start with it clear.
                        ModuleHelper.fodReachedMaxTemp = false;
                    }
                    else
                    {
                        // Only the first capture is graded; any later ones are ignored.
                        ValidateTest(qITestObj, qIvalidationhelpers[0]);
                    }
                }
                else
                {
                    // Reached after Cancel, an unselected case, or a thermo mux that never
                    // enabled.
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

                    // The first PowerTransfer phase whose messages span at least 3360 from first
                    // start to last stop is chosen. For example, first start 120 and last stop
                    // 3500 give 3380, which qualifies.
                    QIPhaseControl qIPhaseControl = null;

                    //At least one Power Transfer phase lasting 3360 s or more
                    if (lstvalidationphases != null)
                    {
                        foreach (var item in lstvalidationphases)
                        {
                            // Last() and First() throw on a phase with no messages; the catch
                            // below then logs it and grading stops.
                            if (item.qIMsgs.Last().dStopTime - item.qIMsgs.First().dStartTime >= 3360)
                            {
                                qIPhaseControl = item;
                                break;
                            }
                        }
                    }

                    // With no qualifying phase, only the parent result is set, to NOT_EXECUTED,
                    // and no sub-results are added.
                    if (qIPhaseControl != null)
                    {
                        //1) V(r) of DC signal
                        QITestResult test = new QITestResult("5.4.2: Measure V(r) of DC signal", 1);
                        // A category-one control error message must exist before the rectified
                        // voltage is judged; without it this sub-result is NOT_EXECUTED.
                        QIMsg CE1msg = ObjComm.objhelper.GetQImessage(lstmessages, true, MsgType.ControlError, MsgCategory.One);
                        if (CE1msg != null)
                        {
                            // The averaged value passes only inside [4.1, 4.3] inclusive. For
                            // example, 4.25 passes, while 4.05 gives NOT_EXECUTED rather than
                            // FAIL.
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

                        }
                        else
                        {
                            test.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test.UpdateTestDesc("TPR Failed to establish communicaiton with BSUT, missing Control error Messages. verify setup and try again.");
                        }


                        qITest.AddTest(test);

                        //4) Commanded 16 ohm.
                        QITestResult test3 = new QITestResult("5.4.2: Set_TPR_to_16ohms_Load", 3);
                        // Looks up the assertion message for the 16 ohm load; null means the step
                        // was never seen and the sub-result is NOT_EXECUTED.
                        var avgload16 = ObjComm.objhelper.GetloadMessage(FWmessages, 16, EloadMode.Percentage, -1);
                        if (avgload16 != null)
                        {
                            // Both channels are averaged with window 0.05, one unit after the load
                            // message start. PASS needs current above 0.2; for example, 0.5
                            // current and 8 voltage are reported as power 4.
                            double OutputCurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Channel3, avgload16.dStartTime + 1, 0.05);
                            double OutputVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Channel2, avgload16.dStartTime + 1, 0.05);
                            if (OutputCurrent > 0.2)
                            {
                                test3.UpdateTestResult(TestResult.PASS);
                                test3.UpdateTestDesc("TPR_1 Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(OutputCurrent * OutputVoltage) + ", at " + ModuleHelper.FormatTime(avgload16.dStartTime + 1)); 
                            }
                            else
                            {
                                test3.UpdateTestResult(TestResult.NOT_EXECUTED);
                                test3.UpdateTestDesc("Tester Could not draw current, please verify setup and run it again.");
                            }
                            // Ties the sub-result to the load message's packet index, using the
                            // same offset time as both start and end.
                            ModuleHelper.Map_TestResult_Index_Timing(test3, avgload16.GlobalPktIndex, avgload16.dStartTime + 1, avgload16.dStartTime + 1);
                            // Records the commanded value 16, not a measured resistance, with the
                            // message start time as text.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", (avgload16.dStartTime).ToString(), "16", Measurement_Unit.Ohms));
                        }
                        else
                        {
                            test3.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test3.UpdateTestDesc("TPR_1 could not switched its load to 16ohms.verify setup and re-run.");

                        }
                        qITest.AddTest(test3);

                        //5) Commanded 8 ohms.
                        QITestResult test4 = new QITestResult("5.4.2: Set_TPR_to 8ohms_Load", 4);
                        var avgload8 = ObjComm.objhelper.GetloadMessage(FWmessages, 8, EloadMode.Percentage, -1);
                        if (avgload8 != null)
                        {
                            double OutputCurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Channel3, avgload8.dStartTime + 1, 0.05);
                            double OutputVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Channel2, avgload8.dStartTime + 1, 0.05);
                            // The 8 ohm step needs current above 0.4; otherwise it follows the 16
                            // ohm step.
                            if (OutputCurrent > 0.4)
                            {
                                test4.UpdateTestResult(TestResult.PASS);
                                test4.UpdateTestDesc("TPR_1 Switched its load to 8ohms. Measured power is :" + ModuleHelper.FormatPower(OutputCurrent * OutputVoltage) + ", at " + ModuleHelper.FormatTime(avgload8.dStartTime + 1));
                            }
                            else
                            {
                                test4.UpdateTestResult(TestResult.NOT_EXECUTED);
                                test4.UpdateTestDesc("Tester Could not draw current, please verify setup and run it again.");
                            }
                            ModuleHelper.Map_TestResult_Index_Timing(test4, avgload8.GlobalPktIndex, avgload8.dStartTime + 1, avgload8.dStartTime + 1);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", (avgload8.dStartTime).ToString(), "8", Measurement_Unit.Ohms));
                        }
                        else
                        {
                            test4.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test4.UpdateTestDesc("TPR_1 could not switched its load to 8ohms.verify setup and re-run.");

                        }
                        qITest.AddTest(test4);

                        QITestResult test5 = new QITestResult("5.4.2: Set_TPR_to_3.5ohms_Load", 5);
                        var avgload3p5 = ObjComm.objhelper.GetloadMessage(FWmessages, 3.5, EloadMode.Percentage, -1);
                        if (avgload3p5 != null)
                        {
                            double OutputCurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Channel3, avgload3p5.dStartTime + 1, 0.05);
                            double OutputVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Channel2, avgload3p5.dStartTime + 1, 0.05);
                            // The 3.5 ohm step needs current above 0.9, the highest of the three
                            // thresholds.
                            if (OutputCurrent > 0.9)
                            {
                                test5.UpdateTestResult(TestResult.PASS);
                                test5.UpdateTestDesc("TPR_1 Switched its load to 3.5ohms. Measured power is :" + ModuleHelper.FormatPower(OutputCurrent * OutputVoltage) + ", at " + ModuleHelper.FormatTime(avgload3p5.dStartTime + 1));
                            }
                            else
                            {
                                test5.UpdateTestResult(TestResult.NOT_EXECUTED);
                                test5.UpdateTestDesc("Tester Could not draw current, please verify setup and run it again.");
                            }
                            ModuleHelper.Map_TestResult_Index_Timing(test5, avgload3p5.GlobalPktIndex, avgload3p5.dStartTime + 1, avgload3p5.dStartTime + 1);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", (avgload3p5.dStartTime).ToString(), "3.5", Measurement_Unit.Ohms));
                        }
                        else
                        {
                            test5.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test5.UpdateTestDesc("TPR_1 could not switched its load to 3.5ohms.verify setup and re-run.");

                        }
                        qITest.AddTest(test5);


                        //7) GetMaxTemperature
                        QITestResult test7 = new QITestResult("5.4.2: Record Surface temperature", 7);
                        // Enables the mux again and takes a fresh reading at validation time; this
                        // reading, not the run's baseline, is the ambient used for grading.
                        ObjComm.objTester.ConfigureThermoMux(true);
                        List<float> temp = ObjComm.objTester.GetCurrentTemperature();

                        // Needs at least two readings, with index 0 as ambient. The index 1 value
                        // is read, but the coil figure reported is TMax.
                        if (temp.Count > 1)
                        {
                            double ambtemp = temp[0];
                            double coiltemp = temp[1];
                            // Ambient must lie in [22, 25] inclusive. Outside that range the step
                            // is NOT_EXECUTED, yet both temperatures are still reported.
                            if (ambtemp >= 22 && ambtemp <= 25)
                            {
                                // PASS needs a rise under 12: TMax 34.5 with ambient 23 gives 11.5
                                // and passes, while TMax 35 gives exactly 12 and fails.
                                if ( Math.Abs(TMax - ambtemp) < 12)
                                {
                                    test7.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    test7.UpdateTestResult(TestResult.FAIL);
                                }                                
                                // "##.##" prints at most two decimals, so 23.456 shows as 23.46.
                                test7.UpdateTestDesc("Measured Ambient temperature is  :" + ambtemp.ToString("##.##")+ " deg.");                               
                                test7.UpdateTestDesc("Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.");
                            }
                            else
                            {
                                test7.UpdateTestResult(TestResult.NOT_EXECUTED);
                                test7.UpdateTestDesc("Ambient temperature is not in limits [22deg ~ 25 deg].please make the setup with Ambient temperature 22~25 degs.");
                                test7.UpdateTestDesc("Measured Ambient temperature is  :" + ambtemp.ToString("##.##") + " deg.");
                                test7.UpdateTestDesc("Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.");
                            }
                            // Ambient is recorded in both range branches, with an empty time
                            // field.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Ambient temperature", "", (ambtemp).ToString(), Measurement_Unit.DegreesC));
                        }
                        else
                        {
                            test7.UpdateTestResult(TestResult.NOT_EXECUTED);
                            test7.UpdateTestDesc("Tester unable to measure Temperature, verify setup and re-run.");
                        }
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
                // Any exception is only logged with the test id. Sub-results added before it stay,
                // later ones are missing, and the parent result is not changed here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " ValidateTest()" + ex);
            }

            return blnTestStatus;
        }
        /// <summary>
        /// Builds the ordered steps the thermal wait tracks: communication established, then loads
        /// of 16, 8 and 3.5 numbered 2 to 4. The count given to StatusMessage matches the four
        /// elements, and the second constructor argument is false only for the first.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusmessageelement = new List<StatusMessageElement>();
            StatusMessageElement e1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Type1ControlError_CommunicationsEstablished);
            e1.strReceivedExpData = "Tester established Communication with BSUT.";
            e1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmessageelement.Add(e1);


            StatusMessageElement e2 = new StatusMessageElement(MsgType.eLoadmessage, true, 2, MsgDecodedEnum.Type1ControlError_CommunicationsEstablished);
            // Matches the 16 that ValidateTest passes to GetloadMessage; the 8 and 3.5 steps below
            // pair the same way.
            e2.EloadinOhms = 16;
            e2.strReceivedExpData = "Tester draws Load of 16 ohms.";
            statusmessageelement.Add(e2);


            StatusMessageElement e3 = new StatusMessageElement(MsgType.eLoadmessage, true, 3, MsgDecodedEnum.Type1ControlError_CommunicationsEstablished);
            e3.EloadinOhms = 8;
            e3.strReceivedExpData = "Tester draws Load of 8 ohms.";
            statusmessageelement.Add(e3);


            StatusMessageElement e4 = new StatusMessageElement(MsgType.eLoadmessage, true, 4, MsgDecodedEnum.Type1ControlError_CommunicationsEstablished);
            e4.EloadinOhms = 3.5;
            e4.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power signal and temperature for 1 hour.";
            statusmessageelement.Add(e4);

            
            return new StatusMessage(statusmessageelement, 4);
        }
    }
}
