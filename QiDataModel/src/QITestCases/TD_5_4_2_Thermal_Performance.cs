/*
 * Runs a long thermal test on the BSUT and grades it afterwards. ExecuteTestcase asks the operator
 * to confirm a one-hour stand-by warm-up and turns on temperature streaming and peak tracking. It
 * then starts the measurement service and the test case, powers up the coil, and waits about an
 * hour while the status list from AddStatusMsgs_A tracks the steps. It stores the peak temperature
 * in TMax and the collected messages as one validation helper. ValidateTest later reads that first
 * helper to grade the rectified voltage, each load step and the ambient-versus-coil temperature,
 * so ExecuteTestcase must run first on the same instance, and testCase must be set before either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case for 5.4.2 thermal performance; the state filled during execution (TMax and the
    /// helper list) is what validation grades, so one instance must serve both phases.
    /// </summary>
    public class TD_5_4_2_Thermal_Performance:iTestCase
    {
        // Communication Object
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field of testCase; it is dereferenced by both execution and validation, so it
        /// has to be assigned before either is called.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with at most one helper per run; ValidateTest reads only
        /// element 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Operator's answer to the warm-up prompt; only OK lets the test start.
        /// </summary>
        private DialogResult dialog = DialogResult.Cancel;
        private double TMax = 0;

        public TestCaseDetails testCase
        {
            get
            {
                return (TestCaseDetails)testObj;
            }
            set
            {
                testObj = value;
            }
        } // testCase
        
        #region Properties
        /// <summary>
        /// Takes the tester communication object from GetTesterCommCfgObject(false) and starts with
        /// an empty helper list, so validation without execution sees no messages.
        /// </summary>
        public TD_5_4_2_Thermal_Performance()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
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
        #endregion

        // Test case execution
        public bool ExecuteTestcase()
        {
            bool blnretValue = false;
            // Set the temperature Data Available. to get the thermistor data persent
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            // Streaming is enabled alongside the data flag so temperature samples arrive during
            // the wait and the maximum can be tracked.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

            // Get the User Permission
            dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour, Click ok after completing of 1 hour or click Cancel to skip this test case. \nMake sure Ambient temperature is in limits of [22deg ~ 25 deg]", ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

            // On Cancel nothing is started and no helper is added, so ValidateTest(QITestResult)
            // later takes its empty-list branch and marks the test FAIL.
            if (dialog == DialogResult.OK)
            {
                // Only the first entry of the test list drives this case; if it is absent or not
                // selected, no service is started and nothing is recorded.
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // Channels sampled by the service during the run; the voltage and power
                        // values read in validation come from the real-time data manager while it
                        // runs.
                        List<MeasurementChannels> mch = new List<MeasurementChannels>(){MeasurementChannels.TS_RectV,MeasurementChannels.TX_Current,MeasurementChannels.TX_Voltage,MeasurementChannels.TX_ActivePower,
                                                                                          MeasurementChannels.TS_Current,MeasurementChannels.TS_Voltage};

                        // Get the coil type .Based on dut profile we need to select the coil type of test
                        CoilType ctype = CoilType.QiCoil_QI21;
                        // Defaults to the QI21 coil and switches to the Guide coil only for the
                        // Guide DUT profile; the chosen type is used to start the test, power up
                        // and tag the helper.
                        if (TeldeVio.QIHelper._dutProfile == DutProfile.Guide) ctype = CoilType.QiCoil_Guide;

                        // Start service
                        ObjComm.Start_Service(testCase.TestId, mch, true, 495);

                        // The capture runs only while temperature data is still enabled; otherwise
                        // the service is stopped without adding a helper, and validation then
                        // fails the test.
                        if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            // Turns on maximum-temperature tracking for the whole wait; it is
                            // switched off again before the maximum is read.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                            // Start test case
                            ObjComm.StartTestCase(28, 1, ctype, false, true);
                            // Set to deepFakeMode
                            ObjComm.Pol_UserInteractions(TestAction.set_FakeMode, CoilType.QiCoil_BPP47, true);
                            // Power Up
                            ObjComm.Pol_UserInteractions(TestAction.PowerUp, ctype, true);

                            // Wait for 1Hours time and log the data
                            ObjComm.waitforvalidMsgs(ObjComm.QITimingParameters._1_HourDelay , ObjComm.QITimingParameters._1_Hour_10_Minutes_Delay , 0, AddStatusMsgs_A());

                            // Tracking is stopped before MaxTemperatureValue is read, so TMax is
                            // the peak seen between power-up and the end of the wait.
                            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                            double Tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                            TMax = Tempvalue;

                            // Get the msgs after wait for 1hour
                            // Before get msgs check for skip.
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                // A skip requested during the wait marks the first test SKIPPED;
                                // ValidateTest() later turns that into FAIL without grading.
                                testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", (int)eILogLevel.FRMWK);
                            }
                            // The messages gathered during the wait are stored with the Test_24
                            // subtest and the coil type used; the helper is added even after a
                            // skip.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_24, ctype));
                        }

                        // Stop service
                        ObjComm.Stop_Service(testCase.TestId ,null , false );
                    }
                } // TestList Count
                
            }
            // blnretValue is not changed in this method; results are reported through the test
            // result objects.
            return blnretValue;
        } // ExecuteTestcase()

        //Validate Testcase;
        public bool ValidateTest()
        {
            // In manual mode no grading is done, but the thermo mux is still closed at the end.
            bool blnretValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                // A skipped run is reported as FAIL and its sub-steps are not evaluated.
                if (testCase.TestResultObject.TestList[0].TestResult == TestResult.SKIPPED) testCase.TestResultObject.TestList[0].TestResult = TestResult.FAIL;
                else blnretValue = ValidateTest(testCase.TestResultObject.TestList[0]);
            }
            // Closes the thermo mux after every validation path, including manual mode and skipped
            // runs.
            ObjComm.objTester.CloseThermoMux();
            return blnretValue;
        }// ValidateTest()

        /// <summary>
        /// copy the  QITestResult  Object that was updated with TestDetails
        /// UpdateTest's the result of the reference object
        /// This function Checks the result of the test case based on the QIvalidation Helper.
        /// </summary>
        /// <param name="qITest"></param>
        public bool ValidateTest(QITestResult qITest)
        {
            bool blnRetValue = false;
            try
            {
                // With no helper, because execution was cancelled, unselected or had temperature
                // disabled, the whole test is marked FAIL and no sub-results are added.
                if (qIvalidationhelpers.Count > 0)
                {
                    // QI messages feed the communication and rectified-voltage checks; assertion
                    // messages hold the load changes used by the three load steps.
                    List<QIMsg> vlaidationmsgs = qIvalidationhelpers[0].qIMsgs;
                    List<AssersionMsg> loadmsgs = qIvalidationhelpers[0].FWassersionMsgs;

                    // 5.4.2.4(2): Measure V(r) of DC signal
                    QITestResult qITestr2 = new QITestResult("5.4.2.4(2) : Measure V(r) of DC signal", 1);
                    // Without a communication-established message the voltage step is ERROR rather
                    // than FAIL, pointing to setup instead of regulation.
                    QIMsg RRmsg = m_ObjComm.objhelper.GetQImessage(vlaidationmsgs, true, MsgType.QI_COMMUNICATION_ESTABLISHED, MsgCategory.Current);

                    if (RRmsg != null)
                    {
                        // The accepted window is 4.1 V to 4.3 V inclusive: 4.25 V passes and 4.35
                        // V fails.
                        double rectifiedvoltage = m_ObjComm.objhelper.VerifyRectifiedVoltage(vlaidationmsgs, 4.2, 0.1);
                        if (rectifiedvoltage < 4.1 || rectifiedvoltage > 4.3)
                        {
                            qITestr2.UpdateTestResult(TestResult.FAIL);
                            qITestr2.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [4.1 ~ 4.2V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(rectifiedvoltage), (int)eILogLevel.USEINPUT);
                        }
                        else
                        {
                            qITestr2.UpdateTestResult(TestResult.PASS);
                            qITestr2.UpdateTestDesc("TPR regulated Rectified voltage Vr, Measured regulated Voltage is " + ModuleHelper.FormatVolt(rectifiedvoltage), (int)eILogLevel.USEINPUT);
                        }
                    }
                    else
                    {
                        qITestr2.UpdateTestResult(TestResult.ERROR);
                        qITestr2.UpdateTestDesc("TPR Failed to establish communicaiton with BSUT, missing Control error Messages. verify setup and try again.", (int)eILogLevel.USEINPUT);
                    }
                    qITest.AddTest(qITestr2);
                    

                    // 5.4.2.4(4): Set TPR to 16ohms load
                    QITestResult qITestr4 = new QITestResult("5.4.2.4(4): Set_TPR_to_16ohms_Load", 3);
                    // Load
                    AssersionMsg loadmsg = m_ObjComm.objhelper.GetloadMessage(loadmsgs, 16, EloadMode.Constant_Power, -1);
                    // A missing 16-ohm load change fails this step; its ohm value must match
                    // EloadinOhms in AddStatusMsgs_A for the lookup to find it.
                    if (loadmsg != null)
                    {
                        // Both averages are taken one second after the load change started, using
                        // the same window argument, so they describe the settled load.
                        double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((long)MeasurementChannels.TX_Power_W, loadmsg.dStartTime + 1, 0.05);
                        double current = FWAppObj.FWHost.RTDataManager.GetAverageValue((long)MeasurementChannels.TX_InputCurrent, loadmsg.dStartTime + 1, 0.05);
                        // Passes when the TX_Power_W average exceeds 0.2; the description reports
                        // the product of the power and current averages and the sample time.
                        if (power > 0.2)
                         {
                             qITestr4.UpdateTestResult(TestResult.PASS);
                             qITestr4.UpdateTestDesc("TPR_1 Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(power * current) + ", at " + ModuleHelper.FormatTime(loadmsg.dStartTime + 1), (int)eILogLevel.USEINPUT);
                         }
                         else // this will never occur though, but verifying for....?
                         {
                             qITestr4.UpdateTestResult(TestResult.FAIL);
                             qITestr4.UpdateTestDesc("Tester Could not draw current, please verify setup and run it again." , (int)eILogLevel.USEINPUT);
                         }
                    }
                    else
                     {
                         qITestr4.UpdateTestResult(TestResult.FAIL);
                         qITestr4.UpdateTestDesc("TPR_1 could not switched its load to 16ohms.verify setup and re-run." , (int)eILogLevel.USEINPUT);
                     }
                    qITest.AddTest(qITestr4);
                    

                    // 5.4.2.4(5.a): Set TPR to 8ohms load
                    QITestResult qITestr5a = new QITestResult("5.4.2.4(5.a): Set_TPR_to 8ohms_Load", 4);
                    // Load
                    AssersionMsg loadmsg1 = m_ObjComm.objhelper.GetloadMessage(loadmsgs, 8, EloadMode.Constant_Power, -1);
                    // Same pattern as the 16-ohm step for the 8-ohm load change, with its own
                    // sub-step number.
                    if (loadmsg1 != null)
                    {
                        double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((long)MeasurementChannels.TX_Power_W, loadmsg1.dStartTime + 1, 0.05);
                        double current = FWAppObj.FWHost.RTDataManager.GetAverageValue((long)MeasurementChannels.TX_InputCurrent, loadmsg1.dStartTime + 1, 0.05);
                        // The pass threshold for this step is 0.4.
                        if (power > 0.4)
                        {
                            qITestr5a.UpdateTestResult(TestResult.PASS);
                            qITestr5a.UpdateTestDesc("TPR_1 Switched its load to 8ohms. Measured power is :" + ModuleHelper.FormatPower(power * current) + ", at " + ModuleHelper.FormatTime(loadmsg1.dStartTime + 1), (int)eILogLevel.USEINPUT);
                        }
                        else // this will never occur though, but verifying for....?
                        {
                            qITestr5a.UpdateTestResult(TestResult.FAIL);
                            qITestr5a.UpdateTestDesc("Tester Could not draw current, please verify setup and run it again.", (int)eILogLevel.USEINPUT);
                        }
                    }
                    else
                    {
                        qITestr5a.UpdateTestResult(TestResult.FAIL);
                        qITestr5a.UpdateTestDesc("TPR_1 could not switched its load to 8ohms.verify setup and re-run.", (int)eILogLevel.USEINPUT);
                    }
                    qITest.AddTest(qITestr5a);
                    

                    // 5.4.2.4(5.b): Set TPR to 3.5ohms load
                    QITestResult qITestr5b = new QITestResult("5.4.2.4(5.b): Set_TPR_to_3.5ohms_Load", 5);
                    // Load
                    AssersionMsg loadmsg2 = m_ObjComm.objhelper.GetloadMessage(loadmsgs, 3.5, EloadMode.Constant_Power, -1);
                    // Same pattern for the 3.5-ohm load change, which starts the one-hour
                    // monitoring phase in the status list.
                    if (loadmsg2 != null)
                    {
                        double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((long)MeasurementChannels.TX_Power_W, loadmsg2.dStartTime + 1, 0.05);
                        double current = FWAppObj.FWHost.RTDataManager.GetAverageValue((long)MeasurementChannels.TX_InputCurrent, loadmsg2.dStartTime + 1, 0.05);
                        // The pass threshold for this step is 0.9.
                        if (power > 0.9)
                        {
                            qITestr5b.UpdateTestResult(TestResult.PASS);
                            qITestr5b.UpdateTestDesc("TPR_1 Switched its load to 3.5ohms. Measured power is :" + ModuleHelper.FormatPower(power * current) + ", at " + ModuleHelper.FormatTime(loadmsg2.dStartTime + 1), (int)eILogLevel.USEINPUT);
                        }
                        else // this will never occur though, but verifying for....?
                        {
                            qITestr5b.UpdateTestResult(TestResult.FAIL);
                            qITestr5b.UpdateTestDesc("Tester Could not draw current, please verify setup and run it again.", (int)eILogLevel.USEINPUT);
                        }
                    }
                    else
                    {
                        qITestr5b.UpdateTestResult(TestResult.FAIL);
                        qITestr5b.UpdateTestDesc("TPR_1 could not switched its load to 3.5ohms.verify setup and re-run.", (int)eILogLevel.USEINPUT);
                    }
                    qITest.AddTest(qITestr5b);

                    // 5.4.2.4(8) Record Surface temperature
                    QITestResult qITestr8 = new QITestResult("5.4.2.4(8): Record Surface temperature", 5);

                    // Temperature Ambient
                    m_ObjComm.objTester.CloseThermoMux();
                    // The mux is closed, reconfigured and then read; the first entry of the
                    // returned list is taken as the ambient temperature.
                    m_ObjComm.objTester.ConfigureThermoMux(true);
                    List<float> testtemp = m_ObjComm.objTester.GetCurrentTemperature(1000);
                    double temperature = testtemp[0];
                    // Reading index 1 needs at least two entries; with fewer, the exception is
                    // logged below and step 8 is not added.
                    double temperature1 = testtemp[1];
                    // The mux is closed right after the read, and ValidateTest() closes it again
                    // afterwards.
                    m_ObjComm.objTester.CloseThermoMux();

                    // Ambient must be between 22 and 25 degrees inclusive; otherwise step 8 fails
                    // no matter what the coil temperature is.
                    if (temperature >= 22 && temperature <= 25)
                    {
                        // Checks the absolute difference between peak and ambient: ambient 23.0
                        // with TMax 33.5 gives 10.5 and passes, while TMax 36.0 gives 13.0 and is
                        // ERROR. A TMax that was never captured (0) also gives ERROR.
                        if (Math.Abs(TMax - temperature) < 12)//delta_temperature
                        {
                            qITestr8.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            qITestr8.UpdateTestResult(TestResult.ERROR);
                        }
                        // The "##.##" format prints up to two decimals, so 23.456 appears as
                        // 23.46.
                        qITestr8.UpdateTestDesc("TPR_1 Measured Ambient temperature is  :" + (temperature.ToString("##.##")) + " deg.", (int)eILogLevel.USEINPUT);
                        qITestr8.UpdateTestDesc("TPR_1 Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.", (int)eILogLevel.USEINPUT);
                    }
                    else
                    {
                        // When ambient is out of range, both measured temperatures are still
                        // logged so the operator can see the values.
                        qITestr8.UpdateTestResult(TestResult.FAIL);
                        qITestr8.UpdateTestDesc("TPR_1 Ambient temperature is not in limits [22deg ~ 25 deg].please make the setup with Ambient temperature 22~25 degs.", (int)eILogLevel.USEINPUT);
                        qITestr8.UpdateTestDesc("TPR_1 Measured Ambient temperature is  :" + (temperature.ToString("##.##")) + " deg.", (int)eILogLevel.USEINPUT);
                        qITestr8.UpdateTestDesc("TPR_1 Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.", (int)eILogLevel.USEINPUT);
                    }
                    // Step 8 is added in every branch that reaches this point, whatever its grade.
                    qITest.AddTest(qITestr8);
                }
                else
                {
                    // This failure is set on the parent result itself, since there are no
                    // sub-steps to attach.
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("Tester unable to run the test case, verify setup and re-run", (int)eILogLevel.USEINPUT);
                }

                
            }
            catch (Exception Ex)
            {
                // Any exception is only logged with the test id; sub-results added before it stay
                // on qITest and the method returns its current value.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " ValidateTest()" + Ex);
            }
            return blnRetValue;
        } // ValidateTest(qITest)        

        // Status message.
        public StatusMessage AddStatusMsgs_A()
        {
            // Builds the ordered expectations that waitforvalidMsgs tracks during the one-hour
            // wait: communication first, then load changes to 16, 8 and 3.5 ohms.
            List<StatusMessageElement> Lstatus = new List<StatusMessageElement>();
            // 1. waiting for MSG_Comm_Established
            StatusMessageElement status = new StatusMessageElement(MsgType.QI_COMMUNICATION_ESTABLISHED, false, 1);
            status.strReceivedExpData = "Tester established Communication with BSUT.";
            status.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Lstatus.Add(status);

            // 2. waiting for load  change
            StatusMessageElement status9 = new StatusMessageElement(MsgType.QI_SET_LOAD_TYPE, true, 2);
            // The ohm values set here match those ValidateTest looks up with GetloadMessage, so
            // changing one requires changing the other.
            status9.EloadinOhms = 16;
            status9.strReceivedExpData = "Tester draws Load of 16 ohms.";
            Lstatus.Add(status9);

            // 3. waiting for load  change
            StatusMessageElement status10 = new StatusMessageElement(MsgType.QI_SET_LOAD_TYPE, true, 3);
            status10.EloadinOhms = 8;
            status10.strReceivedExpData = "Tester draws Load of 8 ohms.";
            Lstatus.Add(status10);

            // 4. waiting for load  change
            StatusMessageElement status11 = new StatusMessageElement(MsgType.QI_SET_LOAD_TYPE, true, 4);
            status11.EloadinOhms = 3.5;
            status11.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power signal and temperature for 1 hour.";
            Lstatus.Add(status11);

            // The count passed with the list is 4, matching the four elements added above.
            return new StatusMessage(Lstatus, 4);
        } // AddStatusMsgs_A()        
    } // Class
} // NameSpace
