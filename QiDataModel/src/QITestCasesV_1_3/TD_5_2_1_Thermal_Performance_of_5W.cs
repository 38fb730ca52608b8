/*
 * Runs a long thermal check on the BSUT and then grades the run from the captured messages and
 * measurements. ExecuteTestcase asks the operator to confirm the warm-up and turns on the
 * thermomux. It records the ambient temperature, starts the service and the tester sequence, waits
 * up to an hour and a half, keeps the peak temperature in TMax, and stores the captured messages
 * in qIvalidationhelpers. ValidateTest reads TMax and that list, so it only gives results after
 * ExecuteTestcase has run on the same instance. The static ModuleHelper.fodReachedMaxTemp flag
 * links the two: ExecuteTestcase reacts to it, and ValidateTest() clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_5_2_1_Thermal_Performance_of_5W : QITestCases.iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the operator's answer to the warm-up prompt; any answer other than OK skips the
        /// whole run.
        /// </summary>
        DialogResult dialog = DialogResult.Cancel;
        /// <summary>
        /// Peak temperature captured during ExecuteTestcase and compared with ambient in
        /// ValidateTest. It stays 0 when fodReachedMaxTemp was set, because it is then never
        /// assigned.
        /// </summary>
        double TMax = 0;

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

        public TD_5_2_1_Thermal_Performance_of_5W()
        {
            // Every instance gets its comm object from the static GetTesterCommCfgObject factory,
            // with an empty list for captured runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The Stop_Service call sits inside both the OK check and the selection check, so a
        /// cancelled or unselected test never starts or stops the service.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool IsTestSucceded = false;
            dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour before the test run, Click ok after completing of 1 hour or click Cancel to skip this test case.", ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            if (dialog == DialogResult.OK)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    try
                    {
                        // These channels are the ones recorded during the run. ValidateTest later
                        // averages VRECT and IOUT from them to work out power and load current.
                        List<MeasurementChannels> chs = new List<MeasurementChannels>() { MeasurementChannels.Tvin, MeasurementChannels.IIN, MeasurementChannels.IOUT, MeasurementChannels.VRECT, MeasurementChannels.Tcase, MeasurementChannels.CoilC };
                        // This coil type is passed to StartTestCase_V_1_3, the thermomux step and
                        // the stored validation helper, while the power-transfer start step passes
                        // PRMC_A9.
                        CoilType coilType = CoilType.PRMC_30mm;
                        //Enable Thermomax
                        if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                            ObjComm.objTester.ConfigureThermoMux(true);
                        // Checked again after the enable attempt. If the thermomux still reports
                        // no data, the whole run is skipped, no helper is added, and
                        // ValidateTest() later reports incomplete messages.
                        if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            System.Threading.Thread.Sleep(2000);
                            //Collect Ambient temperature
                            List<float> tempValues = ObjComm.objTester.GetCurrentTempValues();
                            // The first temperature channel is taken as ambient, and -1 is stored
                            // when the tester returns no values.
                            if (tempValues.Count > 0)
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = tempValues[0];
                            else
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = -1;
                            // The ambient value is kept in a local because AmbTemperatureValue is
                            // shared. It is written back after the tester steps below, so whatever
                            // those steps leave in that field is replaced before the long wait.
                            double AmbTemp = FWAppObj.FWHost.RTDataManager.AmbTemperatureValue;

                            #region Start QIService
                            ObjComm.Start_Service(testCase.TestId, chs, true, 1000);
                            #endregion
                            #region Configure tester
                            ObjComm.StartTestCase_V_1_3(1, coilType, TeldeVio.SectionID._5_2_1_Thermal_Perfromance_of_5_WPT,false,true,null,false,-1,true,0,false,false,-1);
                            ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Start_PowerTransfer, CoilType.PRMC_A9, true, true);

                            // Turned on only around the long wait and turned off before
                            // MaxTemperatureValue is read, so the peak reflects the power-transfer
                            // period.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TeldeVio.TestAction.OD_Offthermomux, coilType, true, true);
                            #endregion
                            #region Restore Ambient temperature, Set differential thermal values.

                            FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = AmbTemp;

                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Ambient Temperature of Thermomux: " + FWAppObj.FWHost.RTDataManager.AmbTemperatureValue.ToString());

                            // Blocks for up to the 1 h 30 min timing parameter while it watches
                            // for the four status stages built by AddStatusMsgs.
                            ObjComm.waitforvalidMsgsThermalTest(10, ObjComm.QITimingParameters._1_Hour_30_Minutes_Delay, 0, AddStatusMsgs());
                            #endregion  Restore Ambient temperature, Set differential thermal values.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                            // When fodReachedMaxTemp is set, the run is failed here and TMax is
                            // left unchanged. The flag is not cleared here; ValidateTest() clears
                            // it and skips grading.
                            if (!ModuleHelper.fodReachedMaxTemp)
                            {
                                double MaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                                TMax = MaxTemp;
                            }
                            else
                            {
                                testCase.TestResultObject.UpdateTestResult( TestResult.FAIL);
                                testCase.TestResultObject.UpdateTestDesc("Tester force stopped the testcase, Temperature difference between Coil and Ambient crossed 12°C");
                            }
                            // Added in both branches, so grading always has the captured messages
                            // whenever the thermomux was enabled and no exception occurred
                            // earlier.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                        }
                    }
                    catch (Exception) { }

                    // Runs after the catch, so the service is stopped even when a step above
                    // throws. In that case no helper may have been added.
                    ObjComm.Stop_Service(testCase.TestId); 
                }
            }
            return IsTestSucceded;
        }

        /// <summary>
        /// Grades only the first captured run. It has three outcomes: a forced stop clears the flag
        /// and keeps the FAIL set during execution, a captured run is graded in detail, and no
        /// capture gives FinishedWithError.
        /// </summary>
        public bool ValidateTest()
        {
            bool IsTestSucceded = false;
            if (ModuleHelper.fodReachedMaxTemp == true)
                ModuleHelper.fodReachedMaxTemp = false;
            else if (qIvalidationhelpers.Count > 0)
                ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.FinishedWithError);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return IsTestSucceded;
        }

        /// <summary>
        /// Adds sub-results to qITest in a fixed order: Vr, power at 16 Ω, 8 Ω and 3.5 Ω,
        /// temperature rise, then load current. All of them depend on finding a power-transfer
        /// phase of about an hour.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool IsTestSucceded = false;
            try
            {
                List<QIMsg> qIMsgs = qIvalidationhelper.qIMsgs;
                List<AssersionMsg> assersionMsgs = qIvalidationhelper.FWassersionMsgs;

                //Look for complete Run with minimum time of 56 minutes ~ 3360 seconds after Power tranfer.
                List<QIPhaseControl> PowertransferPhases = qIvalidationhelper.QIPhaseControl.FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase);
                QIPhaseControl QIPwrtransferPhase = null;
                if (PowertransferPhases != null)
                {
                    foreach (QIPhaseControl QIPwrtransferPhase1 in PowertransferPhases)
                    {
                        // A phase qualifies when its last message stops at least 3360 s after its
                        // first one starts. For example, a phase from 120 s to 3500 s spans 3380 s
                        // and qualifies. The first qualifying phase is the one used.
                        if (QIPwrtransferPhase1.qIMsgs.Last().dStopTime - QIPwrtransferPhase1.qIMsgs.First().dStartTime >= 3360)
                        {
                            QIPwrtransferPhase = QIPwrtransferPhase1;
                            break;
                        }
                    }
                }

                if (QIPwrtransferPhase != null)
                {
                    QITestResult testResult = new QITestResult("5_2_1 : Measure V(r) of DC signal", 1);

                    #region measure Vr of the Rectified voltage.
                    // An RS3 message in the captured list is taken as proof that communication
                    // with the BSUT was set up. Without one, Vr is not measured.
                    QIMsg PowertransferEstablished = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.RS3, MsgCategory.NONE, 0, 0);
                    if (PowertransferEstablished != null)
                    {
                        double VrVal = ObjComm.objhelper.VerifyRectifiedVoltage(qIMsgs, 4.2, 0.1);

                        // VrVal is accepted when it lies between 4.1 V and 4.3 V inclusive. For
                        // example, 4.25 passes and 4.05 gives FinishedWithError.
                        if (VrVal < 4.1 || VrVal > 4.3)
                        {
                            testResult.UpdateTestResult(TestResult.FinishedWithError);
                            testResult.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [4.1 ~ 4.2V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(VrVal));
                        }
                        else
                        {
                            testResult.UpdateTestResult(TestResult.PASS);
                            testResult.UpdateTestDesc("TPR regulated Rectified voltage Vr");
                        }

                    }
                    else
                    {
                        testResult.UpdateTestResult(TestResult.FinishedWithError);
                        testResult.UpdateTestDesc("TPR Failed to establish communicaiton with BSUT, missing Control error Messages. verify setup and try again.");

                    }
                    qITest.AddTest(testResult);
                    #endregion

                    #region Adjust Load to 16 ohms, measure power and print to user.
                    QITestResult testResult1 = new QITestResult("5_2_1 : Set_TPR_to_16ohms_Load", 3);
                    // Looks up the assertion where the e-load switched to 16 Ω resistance mode. If
                    // it is missing, the step reports FinishedWithError.
                    AssersionMsg is16ohms = ObjComm.objhelper.GetloadMessage(assersionMsgs, 16, EloadMode.RESISTANCE);
                    if (is16ohms != null)
                    {
                        // Power is average VRECT times average IOUT, both sampled 1 s after the
                        // load switch with a 0.05 window. For example, 5.0 V × 1.0 A is reported
                        // as 5 W. Power is only reported, never compared with a limit, so a found
                        // switch always passes.
                        var V16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.VRECT, is16ohms.dStartTime + 1, 0.05);
                        var A16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.IOUT, is16ohms.dStartTime + 1, 0.05); ;
                        testResult1.UpdateTestResult(TestResult.PASS);
                        testResult1.UpdateTestDesc("TPR_5W Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(V16 * A16) + ", at " + ModuleHelper.FormatTime(is16ohms.dStartTime + 1) + "");
                    }
                    else
                    {
                        testResult1.UpdateTestResult(TestResult.FinishedWithError);
                        testResult1.UpdateTestDesc("TPR_5W could not switched its load to 16ohms.verify setup and re-run.");
                    }
                    qITest.AddTest(testResult1);
                    #endregion

                    #region Adjust Load to 8 ohms, measure power and print to user.

                    QITestResult testResult2 = new QITestResult("5_2_1 : Set_TPR_to 8ohms_Load", 4);

                    // Same lookup and power report as the 16 Ω step, for an 8 Ω load.
                    AssersionMsg is8ohms = ObjComm.objhelper.GetloadMessage(assersionMsgs, 8, EloadMode.RESISTANCE);
                    if (is8ohms != null)
                    {
                        var V8 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.VRECT, is8ohms.dStartTime + 1, 0.05);
                        var A8 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.IOUT, is8ohms.dStartTime + 1, 0.05);
                        testResult2.UpdateTestResult(TestResult.PASS);
                        testResult2.UpdateTestDesc("TPR_5W Switched its load to 8ohms. Measured power is :" + ModuleHelper.FormatPower(V8 * A8) + ", at " + ModuleHelper.FormatTime(is8ohms.dStartTime + 1) + "");
                    }
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.FinishedWithError);
                        testResult2.UpdateTestDesc("TPR_5W could not switched its load to 3.5ohms.verify setup and re-run.");
                    }
                    qITest.AddTest(testResult2);
                    #endregion

                    #region Adjust Load to 3.5 ohms, measure power and print to user.
                    QITestResult testResult3 = new QITestResult("5_2_1 : Set_TPR_to_3.5ohms_Load", 5);
                    // Same lookup for 3.5 Ω. The result is also reused by the load-current check
                    // further down.
                    AssersionMsg asr3ohms = ObjComm.objhelper.GetloadMessage(assersionMsgs, 3.5, EloadMode.RESISTANCE);
                    if (asr3ohms != null)
                    {
                        var V3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.VRECT, asr3ohms.dStartTime + 1, 0.05);
                        var A3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.IOUT, asr3ohms.dStartTime + 1, 0.05);
                        testResult3.UpdateTestResult(TestResult.PASS);
                        testResult3.UpdateTestDesc("TPR_5W Switched its load to 3.5ohms. Measured power is :" + ModuleHelper.FormatPower(V3 * A3) + ", at " + ModuleHelper.FormatTime(asr3ohms.dStartTime + 1) + "");
                    }
                    else
                    {
                        testResult3.UpdateTestResult(TestResult.FinishedWithError);
                        testResult3.UpdateTestDesc("TPR_5W could not switched its load to 3.5ohms.verify setup and re-run.");
                    }
                    qITest.AddTest(testResult3);
                    #endregion
                    #region measure Surface temperature for given message.
                    QITestResult testResult4 = new QITestResult("5_2_1 : Record Surface temperature", 6);
                    // The thermomux is switched on again and read now, after the run. Element 0 is
                    // taken as ambient and element 1 as the case temperature, so the call needs at
                    // least two readings or it throws into the catch.
                    ObjComm.objTester.ConfigureThermoMux(true);
                    List<float> resultTemp = ObjComm.objTester.GetCurrentTemperature(1000);
                    double AmbTemp = resultTemp[0];
                    double TCase = resultTemp[1];
                    // Passes when the peak and the current ambient differ by less than 12 °C
                    // either way. For example, TMax 35.5 and ambient 25 give 10.5 and pass, while
                    // 38 and 25 give 13 and fail.
                    if (Math.Abs(TMax - AmbTemp) < 12)
                    {
                        testResult4.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        testResult4.UpdateTestResult(TestResult.FAIL);
                    }
                    testResult4.UpdateTestDesc("Measured Coil temperature is  :" + (TMax).ToString("##.##") + " deg.");
                    testResult4.UpdateTestDesc("Measured Ambient temperature is  :" + AmbTemp.ToString("##.##") + " deg.");
                    testResult4.UpdateTestDesc("Difference in Temperature is : " + (TMax - AmbTemp).ToString("0.##") + "°C.");
                    qITest.AddTest(testResult4);

                    #endregion

                    QITestResult testResult5 = new QITestResult("5_2_1 : Monitor Load Current", 7);

                    #region for 3.5 ohms load verify is under 1200mA after regulation.

                    if (asr3ohms != null)
                    {
                        // Only RS3 messages inside the qualifying power-transfer phase that start
                        // after the switch to 3.5 Ω are considered.
                        var corectMsgs = QIPwrtransferPhase.qIMsgs.FindAll(x => x.msgType == MsgType.RS3 && x.dStartTime > asr3ohms.dStartTime);
                        // Looks for a run of 15 consecutive control-error values within -4 to +4
                        // as the point where regulation is reached; an empty list means it was
                        // never reached.
                        var regulatedMsgs = ObjComm.objhelper.GetMaxConsitiveCEVal(corectMsgs, 15, new List<double>() { -4, -3, -2, -1, 0, 1, 2, 3, 4 });
                        var A3endonload = 0.0;
                        if (regulatedMsgs.Count > 0)
                        {
                            // Keeps only messages after the start of the first regulated run, so
                            // the settling period is left out.
                            corectMsgs = corectMsgs.FindAll(x => x.dStartTime > regulatedMsgs.First().dStartTime);
                            foreach (TeldeVio.QIMsg q in corectMsgs)
                            {
                                QIMsgElement Load4 = ObjComm.objhelper.GetQIdecodedElement(q.iMsgElements, MsgDecodedEnum.CE_Value);
                                // The control-error byte is read as two's complement. For example,
                                // 0xFB gives -5, which lies outside ±4 and triggers a current
                                // sample.
                                int Load = QIHelper.ConvertTwosComplementByteToInteger((byte)Load4.ParamValue);
                                // Current is sampled only after messages whose control error lies
                                // outside ±4. Within the band, no sample is taken.
                                if (Load > 4 || Load < -4)
                                {
                                    // Samples are taken 0.1 s after each such message. The band
                                    // 1.14 to 1.26 is 1.2 A ±5%, read on Iout.
                                    A3endonload = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.IOUT, q.dStopTime + 0.1, 0.01);
                                    if (A3endonload <= 1.26 && A3endonload >= 1.14)
                                    {
                                        testResult5.UpdateTestResult(TestResult.PASS);
                                    }
                                    else
                                    {
                                        testResult5.UpdateTestResult(TestResult.FinishedWithError);
                                        testResult5.UpdateTestDesc("Load current is not within (1200mA ±5%) at " + ModuleHelper.FormatTime(q.dStopTime + 0.1));
                                        ModuleHelper.Map_TestResult_Timing(testResult5, q.dStopTime, q.dStopTime + 0.1); ;
                                        // Stops at the first out-of-band current, so the
                                        // FinishedWithError result and its timing mark refer to
                                        // that message and no later sample can change them.
                                        break;
                                    }
                                }
                            }
                            // A result still at NOT_SUPPORTED after the loop means no sample set
                            // anything, because no control error outside ±4 followed regulation.
                            // That case is counted as a pass.
                            if (testResult5.TestResult == TestResult.NOT_SUPPORTED)
                            {
                                testResult5.UpdateTestResult(TestResult.PASS);
                            }
                            if (testResult5.TestResult == TestResult.PASS)
                            {
                                testResult5.UpdateTestDesc("Load current is within (1200±5%)mA");
                            }
                        }
                        else
                        {
                            // No run of 15 in-band control errors after the 3.5 Ω switch, so
                            // regulation is treated as never reached.
                            testResult5.UpdateTestResult(TestResult.FinishedWithError);
                            testResult5.UpdateTestDesc("Load current is not within (1200mA ±5%)");
                        }
                    }
                    else
                    {
                        testResult5.UpdateTestResult(TestResult.FinishedWithError);
                        testResult5.UpdateTestDesc("TPR_5W could not switched its load to 3.5ohms.verify setup and re-run.");
                    }
                    qITest.AddTest(testResult5);
                    #endregion for 3.5 ohms load verify is under 1200mA after regulation.
                }
                else
                {
                    // No power-transfer phase lasted 3360 s, so none of the sub-results are
                    // produced and the whole test gets FinishedWithError.
                    qITest.UpdateTestResult(TestResult.FinishedWithError);
                    qITest.UpdateTestDesc("BSUT failed to maintain Power Trasnfer phase for 1 hour, verify setup and re-run");
                }
            }
            catch (Exception starter)
            {
                // Any sub-results added before the exception stay on qITest. The exception is only
                // logged at DEBUG level, with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, this.testCase.TestId + "-> ValidateTest()" + starter);
            }
            return IsTestSucceded;
        }


        /// <summary>
        /// Builds the stages that the long wait in ExecuteTestcase reports to the operator, in
        /// order: communication through RS3, then GeneralRequest loads of 16 Ω, 8 Ω and 3.5 Ω. Only
        /// the first stage has a not-received text, which asks the operator to adjust the coil.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgs = new List<StatusMessageElement>();

            StatusMessageElement st1 = new StatusMessageElement(MsgType.RS3, false, 1, MsgDecodedEnum.SiQ_Response);
            st1.strReceivedExpData = "Tester established Communication with BSUT.";
            st1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgs.Add(st1);

            StatusMessageElement st2 = new StatusMessageElement(MsgType.GeneralRequest, true, 2, MsgDecodedEnum.SiQ_Response);
            st2.EloadinOhms = 16;
            st2.strReceivedExpData = "Tester draws Load of 16 ohms.";
            msgs.Add(st2);

            StatusMessageElement st3 = new StatusMessageElement(MsgType.GeneralRequest, true, 3, MsgDecodedEnum.SiQ_Response);
            st3.EloadinOhms = 8;
            st3.strReceivedExpData = "Tester draws Load of 8 ohms.";
            msgs.Add(st3);

            StatusMessageElement st4 = new StatusMessageElement(MsgType.GeneralRequest, true, 4, MsgDecodedEnum.SiQ_Response);
            st4.EloadinOhms = 3.5;
            st4.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power signal and temperature for 1 hour.";
            msgs.Add(st4);

            return new StatusMessage(msgs, 4);

        }

    }
}
