/*
 * Runs the operator's selected Qi test cases and records a pass, fail or inform result for each.
 * The engine walks the selected list and finds each case's class by reflection from its enum name.
 * It gives the instance the shared communication object and its case details, calls
 * ExecuteTestcase and then ValidateTest, and folds the selected subtest results into the parent
 * result. The 15W thermal case streams power, voltage and temperature channels through a long
 * power transfer and keeps the peak temperature. Its validation then checks phase length,
 * rectified voltage, load voltage and temperature rise. Cases coordinate through static flags on
 * ModuleHelper and QIHelper, and ExecuteTestcase must run before ValidateTest because it fills the
 * message list and TMax.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static TeldeVio.QIHelper;


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Drives every selected test case in list order, building each case by reflection rather than
    /// through a fixed table, so a new case only needs a class named after its enum value.
    /// </summary>
    internal class QItestEngine1_3
    {
        /// <summary>
        /// One communication object fetched at construction and handed to every case instance, so
        /// all cases in a run share it.
        /// </summary>
        private QI_TesterCommCfg ObjCommunication = null;
        public QItestEngine1_3()
        {
            ObjCommunication = QI_TesterCommCfg.GetTesterCommCfgObject(false);
        }

        /// <summary>
        /// Returns false on every path; each case's outcome is written into its own
        /// TestResultObject. Any exception is logged and ends the loop, so later cases are left
        /// unrun.
        /// </summary>
        public bool ExecuteQiTestcases()
        {
            // Used only to release the full-load resistance after a case that applied it.
            Qi_Controller Qi_Obj = new Qi_Controller();
            bool Result = false;
            try
            {


                // An index loop is used so a force stop can break out after the current case.
                for (int iCount = 0; iCount < ModuleHelper.SelectedTestCaseList.Count; iCount++)
                {
                    TestCaseDetails testObj = ModuleHelper.SelectedTestCaseList[iCount];
                    if (testObj.IsSelected == true)
                    {

                        //to dynamically get the type of tests to be executed based on enum.............
                        var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                        // Matches on the simple type name only and takes the first hit. For
                        // example, the enum value TD_5_2_2_Thermal_Performance_of_15W resolves to
                        // the class below. If no type matches, the case is passed over with no
                        // result and no log entry.
                        var currentType = currentAssembly.GetTypes().FirstOrDefault(t => t.Name == (testObj.TestCaseEnum.ToString()));
                        if (currentType != null)
                        {
                            // Cleared before each case so a skip flag from a previous case cannot
                            // carry over.
                            ModuleHelper.IsSkip_testCase = false;

                            // The matched type must implement iTestCase and have a parameterless
                            // constructor. Otherwise obj is null, the member assignment below
                            // throws, and the outer catch ends the whole run.
                            iTestCase obj = Activator.CreateInstance(currentType) as iTestCase;

                            // Paired with the call taking false after the case finishes, so each
                            // case's log entries are bracketed by a start and an end entry.
                            ObjCommunication.DebugLogging(testObj.DisplayName, true, DateTime.Now.ToLongTimeString(), testObj);

                            // Replaces the communication object the case built in its own
                            // constructor with the engine's shared one.
                            obj.ObjComm = ObjCommunication;
                            obj.testCase = testObj;

                            StatusWindow.Clearresults();
                            ObjCommunication.UpdatetestCurrentStep("Test: " + testObj.TestId + ": Started");

                            // The power profile comes from the default value attached to the enum
                            // member. A profile the DUT does not support is recorded as PASS with
                            // an explanatory note further down.
                            var supportedPower_Profile = (SupportedPowerProfile)EnumHelper.GetEnumDefaultValue(testObj.TestCaseEnum);
                            if (ObjCommunication.GettestCaseSupprotStatus(supportedPower_Profile))
                            {
                                // The case runs only when optimum coil data exists for its coil
                                // type. Otherwise the operator sees a message and the case gets
                                // only a description.
                                if (ObjCommunication.objhelper.ValidateOptimumCoilCheckForExecution(testObj.TestResultObject))
                                {

                                    // These timestamps bracket ExecuteTestcase only, so validation
                                    // time is not counted in the test duration.
                                    ModuleHelper.TestStartTime = DateTime.Now;
                                    obj.ExecuteTestcase();
                                    ModuleHelper.TestStopTime = DateTime.Now;

                                    //Release 15W full load resistance  in case of mismatch
                                    if (QIHelper.IsFullLoadResistanceApplied)
                                    {
                                        // Runs after every executed case, so a case that applied
                                        // full load and did not release it cannot leave it applied
                                        // for the next case.
                                        Qi_Obj.FullLoadResistance(false, 0);
                                        QIHelper.IsFullLoadResistanceApplied = false;
                                    }

                                    // When skip-validation is set, both validation and the subtest
                                    // roll-up are left out, and the result stays as
                                    // ExecuteTestcase left it.
                                    if (QIHelper.test_Skipvalidation == false)
                                    {
                                        // To Stop the test case if there is any Coil type mismatch is Observed
                                        if (QIHelper.stopTestCase_CoilDetectionMismatch)
                                        {
                                            // Clearing the mismatch flag right after recording it
                                            // limits the precautionary result to this one case.
                                            testObj.TestResultObject.UpdateTestDesc("Test execution is stoppped due to coil Mismatch", -1);
                                            testObj.TestResultObject.UpdateTestResult(TestResult.TEST_DONE_WITH_PRECAUTIONARY_ACTION);
                                            QIHelper.stopTestCase_CoilDetectionMismatch = false;
                                        }
                                        else
                                        {
                                            // Validation and the SS check run only when the ping
                                            // check on the captured trace succeeds. Otherwise the
                                            // case is left without validated subtests.
                                            if (ObjCommunication.objhelper.CheckPingInTrace(testObj.TestResultObject, obj.qIvalidationhelpers))
                                            {
                                                obj.ValidateTest();
                                                ObjCommunication.objhelper.ValidateSSCheck(testObj.TestResultObject, obj.qIvalidationhelpers);

                                            }
                                        }
                                        // Each selected subtest's result is passed into the parent
                                        // one by one. How repeated updates combine depends on
                                        // UpdateTestResult.
                                        for (int i = 0; i < testObj.TestResultObject.TestList.Count; i++)
                                        {
                                            if (testObj.TestResultObject.TestList[i].m_IsSelected)
                                                testObj.TestResultObject.UpdateTestResult(testObj.TestResultObject.TestList[i].TestResult);
                                        }

                                    }
                                }
                                else
                                {

                                    // Start and stop are set together, so a case skipped for
                                    // missing coil data reports an almost zero duration.
                                    ModuleHelper.TestStartTime = DateTime.Now;
                                    ModuleHelper.TestStopTime = DateTime.Now;

                                    FWAppObj.FWHost.ShowMessage(string.Format("Optimum Coil Data is not updated for {0}", testObj.TestResultObject.TestCoilType),
                                        null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                        MessageBoxOptions.DefaultDesktopOnly, true, null);
                                    testObj.TestResultObject.UpdateTestDesc(string.Format("Optimum Coil Data is not updated for {0}", testObj.TestResultObject.TestCoilType), -1);

                                }
                            }
                            else
                            {
                                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                                testObj.TestResultObject.UpdateTestDesc("Test case is not supported for :" + QIHelper._dutProfile.ToString() + " Power Profile", -1);
                            }
                            ObjCommunication.DebugLogging(testObj.DisplayName, false, DateTime.Now.ToLongTimeString(), testObj);

                            // A force stop marks the current case FAIL and breaks out of the loop,
                            // so the remaining selected cases are never executed.
                            if (ModuleHelper.ForceStoptestCase == true)
                            {
                                testObj.TestResultObject.TestResult = TestResult.FAIL;
                                break;
                            }
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // The null-conditional keeps the log call itself from throwing if ex were null.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE_ERROR, "QiTestEngine13 -> ExecuteQiTestcases()" + ex?.ToString());
            }
            return Result;
        }


    }

    /// <summary>
    /// TD_5_2_2: Test Power transfer performance at 15W based on L1.1
    /// </summary>
    internal class TD_5_2_2_Thermal_Performance_of_15W : iTestCase
    {
        /// <summary>
        /// Starts as the constructor's own instance; the engine replaces it through ObjComm before
        /// execution.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one helper per completed capture and read at index 0 by
        /// ValidateTest.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Holds the operator's answer to the warm-up prompt; anything but OK skips the capture.
        /// </summary>
        DialogResult dialog = DialogResult.Cancel;
        /// <summary>
        /// Peak temperature kept from the run, read by the temperature subtest. It stays 0 if the
        /// run was force-stopped or never reached the capture.
        /// </summary>
        private double TMax = 0;
        public TestCaseDetails testCase 
        { 
            get{ return testObj; } 
            set{ testObj = value; }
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

        public TD_5_2_2_Thermal_Performance_of_15W()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Confirms warm-up with the operator, then streams measurements through a power transfer
        /// lasting up to the 1 hour 30 minutes timing parameter while tracking peak temperature. It
        /// ends by storing the captured messages for validation. The returned flag stays false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Result = false;
            //this event should always be true to see the measurements in the Measurements Data UI,
            //hence not updating it through GUI. 
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

             // On Cancel nothing is captured and qIvalidationhelpers stays empty.
             dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour before the test run, Click ok after completing of 1 hour or click Cancel to skip this test case.",
                                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
            if (dialog == DialogResult.OK)
            {
                
                if (testCase.TestResultObject.m_IsSelected == true)
                {

                    try
                    {
                        // These six channels are streamed for the whole run; validation later
                        // reads Voltage_Vout averages and the temperature maximum from them.
                        List<MeasurementChannels> m2 = new List<MeasurementChannels> { MeasurementChannels.Power_Pin, MeasurementChannels.Power_15W_Pout, MeasurementChannels.Voltage_Vout, MeasurementChannels.Temperature_Ambient, MeasurementChannels.Temperature_Coil, MeasurementChannels.Temperature_IC };
                        CoilType coilType = CoilType.PRU_15W_main_coil_for_16L;

                        // The thermomux is configured only when temperature data is not yet
                        // flowing. The flag is checked again just after, so a failed configuration
                        // falls through to the error message instead of running blind.
                        if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == false)
                            ObjComm.objTester.ConfigureThermoMux(true);

                        //execution
                        if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            // wait for 2 sec to get stable temp reading...
                            System.Threading.Thread.Sleep(2000);
                            //get initial TMAmb... as a workaround for bug in USB/MUX interface
                            var tempValue = ObjComm.objTester.GetCurrentTempValues();
                            // Index 0 of the reading is taken as ambient; an empty reading stores
                            // -1.
                            if (tempValue.Count > 0)
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = tempValue[0];
                            else
                                FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = -1;

                            // Kept in a local so the same ambient value can be written back after
                            // the operator interactions below.
                            double AmbientTemperature = FWAppObj.FWHost.RTDataManager.AmbTemperatureValue;

                            ObjComm.Start_Service(testCase.TestId, m2, true, 1000);
                            ObjComm.StartTestCase_V_1_3(2, coilType, SectionID.Section_2, true, true, null, false, -1, true, 0, false, false, -1);

                            ObjComm.Pol_UserInteractions(TestAction.TestAction_O, CoilType.CoilType_A11, true, true);

                            // Peak tracking is on only from coil placement until the thermal wait
                            // ends, so MaxTemperatureValue covers the power transfer period only.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.TestAction_N, coilType, true, true);

                            //to make sure we have right amb temp
                            FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = AmbientTemperature;
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE_INFORMATION, "Ambient Temperature of Thermomux: " + FWAppObj.FWHost.RTDataManager.AmbTemperatureValue.ToString());

                            // Blocks for the thermal wait window, showing the operator status
                            // built by AddStatusMsgs while it waits.
                            ObjComm.waitforvalidMsgsThermalTest(10, ObjComm.QITimingParameters._1_Hour_30_Minutes_Delay, 0, AddStatusMsgs());

                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                            // When the force-stop flag is set, TMax keeps its previous value and
                            // the case is marked inform-only. ValidateTest later clears the flag
                            // instead of validating.
                            if (ModuleHelper.fodReachedMaxTemp)
                            {
                                testCase.TestResultObject.UpdateTestResult(TestResult.TEST_INFORM_ONLY);
                                testCase.TestResultObject.UpdateTestDesc("Tester force stopped the testcase, Temperature difference between Coil and Ambient crossed 12°C", -1);
                            }
                            else
                            {
                                double TmaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                                TMax = TmaxTemp;
                            }

                            // The captured messages are stored even after a forced stop, although
                            // ValidateTest then ignores them.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                        }
                        else
                        {
                            FWAppObj.FWHost.ShowMessage("Unexpected Error encountered reading thremomux data, unplug thermomux and plug it back again.",
                                    null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly, true, null);
                        }
                    }

                    catch (Exception ex)
                    {
                    }

                    // Runs whenever the case was selected, including after an exception in the
                    // capture block, so the measurement service is always stopped.
                    ObjComm.Stop_Service(testCase.TestId);
                }
            }
            return Result;
        }

        /// <summary>
        /// After a forced stop this only clears the flag, so the next case starts without it.
        /// Otherwise it validates the first stored capture, and with no capture it marks the case
        /// FAIL.
        /// </summary>
        public bool ValidateTest()
        {
            bool Result = false;
            if (ModuleHelper.fodReachedMaxTemp)
                ModuleHelper.fodReachedMaxTemp = false;
            else
                if (qIvalidationhelpers.Count > 0)
                ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }

            return Result;
        }

        /// <summary>
        /// Adds up to three subtests: rectified voltage, load voltage across control error
        /// messages, and temperature rise. None are added if no power transfer phase lasts about an
        /// hour.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Result = false;

            try
            {
                var QIMsgs = qIvalidationhelper.qIMsgs;
                var FWAssersionMsgs = qIvalidationhelper.FWassersionMsgs;
                // Collects every power transfer phase in the capture; a dropped transfer can split
                // the run into several shorter phases.
                var PTMPhase = qIvalidationhelper.QIPhaseControl.FindAll(x=>x.PhaseType == Phase_Type.Power_Transfer_Phase);

                QIPhaseControl ptPhase = null;
                if (PTMPhase != null)
                {
                    // Phases are checked in list order and the first long enough wins. The length
                    // runs from the first message's start to the last message's stop, and 3600 -
                    // 240 = 3360 seconds is 56 minutes.
                    foreach (var item in PTMPhase)
                    {
                        //go through each PTM phase until no greater than 1 hour PTM phase found...
                        if (item.qIMsgs.Last().dStopTime - item.qIMsgs.First().dStartTime >= 1 * 60 * 60 - 240)//chk for greater than or equal to 56 min 
                        {
                            //we found one long enough...
                            ptPhase = item;
                            break;
                        }
                    }
                }

                if (ptPhase != null)
                {
                    QITestResult Result_5_2_2 = new QITestResult("5_2_2 : Measure V(r) of DC signal", 1);
                    // Searches the whole capture, not just the chosen phase, for a control error
                    // status message proving communication took place.
                    var CSmsg = ObjComm.objhelper.GetQImessage(QIMsgs, true, MsgType.ControlError, MsgCategory.STATUS, 0, 0);
                    if (CSmsg != null)
                    {
                        // Target 12 V with a 0.05 fraction. The window below is 12 × 0.95 = 11.4
                        // to 12 × 1.05 = 12.6 V with both bounds inclusive, so 12.6 passes and
                        // 11.39 fails.
                        double vr = ObjComm.objhelper.VerifyRectifiedVoltage(QIMsgs, 12, 0.05);

                        if (vr < 11.4 || vr > 12.6)
                        {
                            Result_5_2_2.UpdateTestResult(TestResult.FAIL);
                            Result_5_2_2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [11.4 ~ 12.6V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(vr), -1);
                        }
                        else
                        {
                            Result_5_2_2.UpdateTestResult(TestResult.PASS);
                            Result_5_2_2.UpdateTestDesc("TPR regulated Rectified voltage Vr", -1);
           
                        }
                    }
                    else
                    {
                        Result_5_2_2.UpdateTestResult(TestResult.FAIL);
                        Result_5_2_2.UpdateTestDesc("TPR Failed to establish communicaiton with BSUT, missing Control error Messages. verify setup and try again.", -1);
                    }
                    qITest.AddTest(Result_5_2_2);

                    QITestResult Result_5_2_2_b = new QITestResult("5_2_2 : Monitor Load voltage", 2);
                    // The first control error in the phase whose first decoded element is -1, 0,
                    // 1, 2 or 3 marks where regulation is checked from.
                    var ceMsg = ptPhase.qIMsgs.Find(x=>x.msgType == MsgType.ControlError && (x.iMsgElements[0].DecodedVal == 0 || x.iMsgElements[0].DecodedVal == 1 || x.iMsgElements[0].DecodedVal == -1 || x.iMsgElements[0].DecodedVal == 2 || x.iMsgElements[0].DecodedVal == 3));
                    //condition 1 =>The PTx shall regulate the load voltage to a target value of (12 ± 5 %) V until the end of the time intervall ptd3s. The PTx is not required to regulate the Load Voltage to this range before thie end of Control error response time intervall ptd3s.
                   
                    if (ceMsg != null)
                    {
                        // Every later control error in the phase is checked, including the start
                        // message itself. Each one is sampled by averaging Vout from 0.1 s after
                        // its start, so a message at 100.0 s is sampled at 100.1 s.
                        var qIMsgs = ptPhase.qIMsgs.FindAll(x=>x.msgType == MsgType.ControlError && x.dStartTime >= ceMsg.dStartTime);

                        foreach (var item in qIMsgs)
                        {
                            double val = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Voltage_Vout, item.dStartTime + 0.1, 0.01);
                            if (val <= 12.6 && val >= 11.4)
                                { 
                              
                                Result_5_2_2_b.UpdateTestResult(TestResult.PASS); 
                            }
                            else
                            {
                                Result_5_2_2_b.UpdateTestResult(TestResult.FAIL);
                                Result_5_2_2_b.UpdateTestDesc("PTx couldnot regulate to a Load voltage of (12 ± 5 %)V at " + ModuleHelper.FormatTime(item.dStartTime + 0.1), -1);
                                ModuleHelper.Map_TestResult_Timing(Result_5_2_2_b, item.dStartTime, item.dStartTime + 0.1);
                                break;
                            }
                        }

                        // Still PASS only if no sample left the window, because the loop breaks on
                        // the first FAIL. The description then reports the voltage at the starting
                        // message.
                        if (Result_5_2_2_b.TestResult == TestResult.PASS)
                        {
                            if (ceMsg != null)
                            {
                                double val2 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.Voltage_Vout, ceMsg.dStartTime + 0.1, 0.01);
                                Result_5_2_2_b.UpdateTestDesc("Measured Load Voltage is " + ModuleHelper.FormatVolt(val2) + " at " + ModuleHelper.FormatTime(ceMsg.dStartTime + 0.1), -1);
                            }
                            Result_5_2_2_b.UpdateTestDesc("PTx regulated to a Load voltage of (12 ± 5 %)V", -1);
                        }
                    }
                    else
                    {
                        Result_5_2_2_b.UpdateTestResult(TestResult.FAIL);
                        Result_5_2_2_b.UpdateTestDesc("PTx couldnot regulated to a Load voltage of (12 ± 5 %)V continuously", -1);
                    }

                    qITest.AddTest(Result_5_2_2_b);

                    QITestResult Result_5_2_2_c = new QITestResult("5_2_2 : Record Surface temperature", 3);

                    // Ambient is read again after the run, so the rise compares the run's peak
                    // with the current ambient rather than with the value saved before the run.
                    ObjComm.objTester.ConfigureThermoMux(true);
                    List<float> TempValues = ObjComm.objTester.GetCurrentTemperature(1000);
                    double Tamb = TempValues[0];
                    double Tcoil = TempValues[1];
                    

                    // A rise below 12°C in magnitude passes and a larger one is inform-only. For
                    // example, TMax 37.5 with Tamb 26.0 gives 11.5 and passes, while TMax 38.2
                    // gives 12.2 and is inform-only.
                    if (Math.Abs(TMax - Tamb) < 12)
                    {
                        Result_5_2_2_c.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        Result_5_2_2_c.UpdateTestResult(TestResult.TEST_INFORM_ONLY);
                    }
                    Result_5_2_2_c.UpdateTestDesc("Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.", -1);
                    Result_5_2_2_c.UpdateTestDesc("Measured Ambient temperature is  :" + Tamb.ToString("##.##") + " deg.", -1);
                    Result_5_2_2_c.UpdateTestDesc("Difference in Temperature is : " + (TMax - Tamb).ToString("0.##") + "°C.", -1);
                    qITest.AddTest(Result_5_2_2_c);
                }
                else
                {
                    // With no phase of 56 minutes or more, the parent fails and no subtests are
                    // added.
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("BSUT failed to maintain Power Trasnfer phase for 1 hour.", -1);
                }
            }
            catch (Exception ex)
            {
                // Subtests already added before an exception stay in qITest; the exception is only
                // logged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE_ERROR, testCase.TestId + "-> ValidateTest()" + ex?.ToString());
            }

            return Result;
        }

        /// <summary>
        /// Builds the operator status for the thermal wait with a single element tracking
        /// ControlError messages. It switches between its two texts depending on whether
        /// communication with the BSUT has been seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var ObjViewStMsg = new List<StatusMessageElement>();

            var objmsgele1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.PASS);
            objmsgele1.strReceivedExpData = "Tester established Communication with BSUT.";
            objmsgele1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ObjViewStMsg.Add(objmsgele1);

            StatusMessage Status = new StatusMessage(ObjViewStMsg, 4);
            return Status;
        }
    }
}
