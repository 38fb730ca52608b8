/*
 * Runs a load-ramp test on a PPDE v1.1 transmitter and then validates the recorded power-transfer
 * negotiation. ExecuteTestcase calls RunFOD, which calls RunFODtestCase to start a measured tester
 * service, apply the load and wait for messages. RunFODtestCase reads the firmware assertions to
 * find the load at which the transmitter removed power, and RunFOD grades that current against
 * 1000 mA. ExecuteTestcase then stores the collected messages as a validation entry. ValidateTest
 * passes the first entry to ValidateTest1, which checks 5 V regulation, the 100 mA load, control
 * error counts, Request_PP_TX, PP_SET and 10 V regulation in sequence, while icount ties the two
 * phases together through the service name.
 */
namespace QiDataModel.Quavilor_PPDE_V1_1
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AppFrameWork;

    using QiDataModel.QITestCases;
    using TelroTra;
    using TeldeVio;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using System.Threading;


    public class TD_6_1_PP_TX_PREF_FOD_PP_TC1e : iTestCase
    {
        #region Private Members
        /// <summary>
        ///  Private test object for storing test details
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        ///  Private test object for storing test details
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        ///  Private test object for storing test details
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on each RunFODtestCase call and never reset here. TestId plus this count
        /// names the tester service, and ValidateTest uses the same name to rename the last capture
        /// back to TestId.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to 0 by ExecuteTestcase and passed to waitforvalidMsgsFOD as its message count
        /// argument.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Cleared at the start of each RunFOD and given one maximum temperature per RunFODtestCase
        /// run.
        /// </summary>
        List<double> itempvalues = new List<double>();
        #endregion

        #region "Constructor"

        public TD_6_1_PP_TX_PREF_FOD_PP_TC1e()
        {            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();                               
        }

        #endregion "Constructor"

        #region "ITestCase interface implementation"
        /// <summary>
        ///  Testcase object for storing test details
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// This property will hold the Tester Communication component
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// This property will hold the list of validations required for test case
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// This method includes the major steps / procedure to be
        /// executed with respect to the test case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bretval = false;
            // Other DUT profiles skip everything and leave the result untouched.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.PPDE_v1_1_Model)
            {
                TeldeVio.QIHelper.IsFODTestEnabled = true;
                iFWmsgCount = 0;
                // The else below pairs with this selection check, not with the profile check: an
                // unselected case is marked PASS with a not-applicable note.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    QITestResult QITest = new QITestResult("TD_6_1 : Verify Load Ramp", 1);
                    // The target load is 1000 mA, and 60 is passed through as the maximum
                    // temperature for the message wait.
                    RunFOD(1000, QITest, 60);   
                    testCase.TestResultObject.AddTest(QITest);
                    // The entry is added even when RunFOD ended INCOMPLETE or ABORT, so
                    // ValidateTest still has messages to check.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.GetDefaultProductCoil));
                   
                   
                    // After the run, temperature streaming is turned off. When the property bag's
                    // FOD condition is true, the electronic load is also put in constant-power
                    // mode.
                    FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                    if ((Boolean)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestCaseFODCondition))
                        ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Constant_Power);

                }
                else
                {
                    testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.");
                }
            }
            return bretval;
        }       
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)

        {
            bool bStatus = false;
            try
            {
                     {
                    double testDuration = 0;
                    double detachCurrent = 0;
                    itempvalues.Clear();
                    // A false return means RunFODtestCase stopped before starting the service,
                    // because the force-stop or skip flag was set. That case is reported as
                    // missing thermomux data.
                    if (RunFODtestCase((int)dmaxcurrent_mA, out testDuration, out detachCurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        // The retry flag is cleared here so it does not also mark the next test
                        // case INCOMPLETE.
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        // The threshold is a fixed 1000, matching the target ExecuteTestcase
                        // passes. A detachCurrent of 750 gives FAIL with "removed power signal at
                        // 750 mA", -1 gives the "before applying load" text, and 1000 or more
                        // passes.
                        if (detachCurrent < 1000)
                        {
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                if (detachCurrent != -1)
                                    qITestResult.UpdateTestDesc("BSUT removed power signal at " + detachCurrent.ToString() + " mA, Target load is " + dmaxcurrent_mA.ToString() + " mA.");
                                else
                                    qITestResult.UpdateTestDesc("BSUT removed power signal before applying load, Target load is " + dmaxcurrent_mA.ToString() + " mA.");
                            }
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.PASS);
                            qITestResult.UpdateTestDesc("Power Transmitter Product does not remove the Power Signal");
                        }
                        return bStatus;
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                    }

                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TestCasesDebugging, testCase.TestId + " -> ValidateTest()" + ex);
                // Any exception marks the sub-result ABORT, and bStatus is returned unchanged.
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }

            return bStatus;
        }
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool bretval = false;
            TestDuration = 0;
            detachCurrent = 0;
            // The counter advances before the early returns, so skipped runs also use up a number.
            icount++;
            
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TestCasesDebugging, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            // The TSensors, Eload, VIN and IIN channels are recorded while the service runs.
            List<MeasurementChannels> msmtslist = new List<MeasurementChannels>() { MeasurementChannels.TSensors, MeasurementChannels.Eload, MeasurementChannels.VIN, MeasurementChannels.IIN };


            // Reset before the service starts so that MaxTemperatureValue, read later, covers only
            // this run.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), msmtslist, true, 495);
            {

                // From here the method returns true even when no load or removal assertion is
                // found. RunFOD then grades detachCurrent as set below.
                bretval = true;

                // The order matters. The user removes the coil, the previous case is cleared, the
                // PPDE coil is selected, the load limits are set to the target maximum and a
                // minimum of 100, the FOD duration is set to 600, and the special FOD section is
                // started. Only then is the user asked to place the coil, so communication begins
                // with the load setup in place.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.PPDE_Coil, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(100, 1);
                TeldeVio.QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.PPDE_Coil, SectionID_PPDE_1_0.SpecialSection_FOD, false, false, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, false);



                // Waits up to the fifteen-minute delay for the data packet expected by
                // AddStatusMsgs_A, passing maxTemp as the temperature limit.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._15_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);

                double dmaxTemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(dmaxTemperature);


                // Both lookups take the first matching assertion in the list.
                AssersionMsg Pt = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FodFailureSignalRemoved);
                AssersionMsg dmaxload = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FodLoadAppliedOrStopped);
                if (Pt != null && dmaxload != null)
                {
                    {
                        // The duration runs from the load assertion's stop to the removal's start.
                        TestDuration = Pt.dStartTime - dmaxload.dStopTime;
                        // The load in force at the drop is read from the assertion just before the
                        // removal message. If that index is absent, the load assertion's value is
                        // used instead.
                        AssersionMsg prevMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.iMsgInd == Pt.iMsgInd - 1);
                        detachCurrent = (prevMsg ?? dmaxload).EloadValue;
                    }
                }
                else
                {
                    // With no removal assertion, the target current is assumed when a load
                    // assertion exists and is replaced below. With no load assertion at all, -1
                    // makes RunFOD report removal before the load was applied.
                    detachCurrent = dmaxload != null ? dmaxcurrent_mA : -1;
                    if (dmaxload != null)
                    {
                        // The duration runs from the load start to the end of the last captured Qi
                        // message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - dmaxload.dStartTime;
                        bool isConstantVLoad = false;
                        // Walks the assertion list backwards to the latest firmware assertion and
                        // takes its load value. For example, a latest entry at 1000 mA in a
                        // non-constant-voltage mode yields 1000 and RunFOD passes. A
                        // constant-voltage entry instead sets detachCurrent to -1, which RunFOD
                        // reports as FAIL.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgQiFWAssertion.FWAsserMsgTypeEnum.FWassertionMsg)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Constant_Voltage)
                                    isConstantVLoad = true;
                                else
                                    isConstantVLoad = false;
                                break;
                            }
                        }
                        if (isConstantVLoad)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }

                }
            }

            // IsTestcasesavin is cleared before the service is stopped under the same numbered
            // name it was started with.
            ModuleHelper.IsTestcasesavin = false;

            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return bretval;
        }
        /// <summary>
        /// Enables the thermomux if temperature data is off, then asks the user to wait for ambient
        /// temperature and returns OK or Cancel. The cut-off current shows up to three decimals, so
        /// 812.5 appears as "812.5".
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dr = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at "+ cutOffCurrent.ToString("#0.###") +" mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine
            , ModuleHelper.AppName, MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);
            return dr;
        }
        /// <summary>
        /// Validating method to validate the messages
        /// </summary>
        /// <returns>sureness</returns>
        public bool ValidateTest()
        {
            bool validationstatus = false;
            try
            {
                // Renames the capture saved under TestId plus icount to plain TestId. This relies
                // on icount still holding the value used by the last RunFODtestCase.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first validation entry is checked, which is the one ExecuteTestcase
                    // added.
                    validationstatus = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Without an entry, a result already PASS, as for an unselected case, is kept,
                    // and anything else becomes INCOMPLETE.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }


                }
            }

            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TestCasesDebugging, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return validationstatus;
        }
        /// <summary>
        /// This for Validation logic
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bValidationStatus = false;
            try
            {
                // The seven sub-results are numbered 1 to 7. Each later one is checked only after
                // the one before it is found, so a missing step leaves the later ones unreported.
                QITestResult testResult5V = new QITestResult("TD_6_1 : Regulate to 5V", 1);
                QITestResult testResult100mAPower = new QITestResult("TD_6_1 : Switch load current to 100mA", 2);
                QITestResult testResult10ControlErr = new QITestResult("TD_6_1 : Verify 10 consequent control error packets", 3);
                QITestResult testResultRequestPPTX = new QITestResult("TD_6_1 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult testResult40ControlErr = new QITestResult("TD_6_1 : Verify 40 consequent control error packets", 5);
                QITestResult testResultPPSET = new QITestResult("TD_6_1 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult testResult10V = new QITestResult("TD_6_1 : Regulate to 10V", 7);
                
                // If no phase-4 application messages are found, the 5 V sub-result is reported
                // INCOMPLETE and nothing else is checked.
                TeldeVio.QIPhaseControl QIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Phase4, 0, 40, MsgType.QIMsgByApplication);
                if (QIPhase_CE != null)
                {
                    ObjComm.objhelper.validateVR(testResult5V, QIPhase_CE.qIMsgs, 5.0,5,true);                  
                    qITest.AddTest(testResult5V);
                    // A 5 V result that is not PASS ends validation here, with no further
                    // sub-results.
                    if (testResult5V.TestResult == TestResult.PASS)
                    {
                        // The search for the 100 mA constant-voltage load starts at the first
                        // PP_SET reception assertion. An exact 100 mA match is preferred, and
                        // failing that any value from 98 to 102 is accepted.
                        int idx = qIvalidationhelper.FWassersionMsgs.FindIndex(x => x.msgType == MsgQiFWAssertion.FWAsserMsgTypeEnum.ReceivePP_SET);
                        AssersionMsg asr100mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 100, EloadMode.Constant_Voltage, idx, 0);
                        if (asr100mA == null)
                            asr100mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 98, 102, EloadMode.Constant_Voltage, idx);
                        if (asr100mA != null)
                        {
                            testResult100mAPower.UpdateTestResult(TestResult.PASS);
                            testResult100mAPower.UpdateTestDesc("Tester applied 100mA load current at " + ModuleHelper.FormatTime(asr100mA.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(testResult100mAPower, asr100mA.GlobalPktIndex, asr100mA.dStartTime, asr100mA.dStopTime);
                            qITest.AddTest(testResult100mAPower);


                            // The 12 here and the 6 used for PP_SET match the 0x0C and 0x06 in the
                            // sub-result titles.
                            TeldeVio.QIMsg Prop28 = ObjComm.objhelper.GetExpectedQIMessage(QIPhase_CE.qIMsgs, MsgType.QIMsgByApplication, MsgDecodedEnum.Rx_START_PP_TX, 12);
                            if (Prop28 != null)
                            {
                                // Counts received data packets that start between the 100 mA load
                                // start and the Request_PP_TX start, both inclusive. Other message
                                // types in between do not reset the count. With 12 packets the
                                // step passes and its timing spans the first to the last of them,
                                // while 9 give INCOMPLETE.
                                var Msg3 = QIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr100mA.dStartTime && x.dStartTime <= Prop28.dStartTime && x.msgType == MsgType.ReceiveDataPacket);
                                if (Msg3.Count >= 10)
                                {
                                    testResult10ControlErr.UpdateTestResult(TestResult.PASS);
                                    testResult10ControlErr.UpdateTestDesc("Tester sent 10 consequent control error packets");
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult10ControlErr, Msg3.First().GlobalPktIndex, Msg3.First().dStartTime, Msg3.Last().dStopTime);
                                    qITest.AddTest(testResult10ControlErr);
                                }
                                else
                                {
                                    testResult10ControlErr.UpdateTestResult(TestResult.INCOMPLETE);
                                    testResult10ControlErr.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                    qITest.AddTest(testResult10ControlErr);
                                }
                                // Request_PP_TX is reported PASS once found, whatever the control
                                // error count was.
                                testResultRequestPPTX.UpdateTestResult(TestResult.PASS);
                                testResultRequestPPTX.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(testResultRequestPPTX, Prop28.GlobalPktIndex, Prop28.dStartTime, Prop28.dStopTime);
                                qITest.AddTest(testResultRequestPPTX);

                                TeldeVio.QIMsg Prop28062C = ObjComm.objhelper.GetExpectedQIMessage(QIPhase_CE.qIMsgs, MsgType.QIMsgByApplication, MsgDecodedEnum.Rx_START_PP_TX, 6);
                                if (Prop28062C != null)
                                {
                                    // Same count as above, but from Request_PP_TX to PP_SET, with
                                    // a threshold of 40.
                                    var Msg2 = QIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28.dStartTime && x.dStartTime <= Prop28062C.dStartTime && x.msgType == MsgType.ReceiveDataPacket);
                                    if (Msg2.Count >= 40)
                                    {
                                        testResult40ControlErr.UpdateTestResult(TestResult.PASS);
                                        testResult40ControlErr.UpdateTestDesc("Tester sent 40 consecutive control error packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(testResult40ControlErr, Msg2.First().GlobalPktIndex, Msg2.First().dStartTime, Msg2.Last().dStopTime);
                                        qITest.AddTest(testResult40ControlErr);
                                    }
                                    else
                                    {
                                        testResult40ControlErr.UpdateTestResult(TestResult.INCOMPLETE);
                                        testResult40ControlErr.UpdateTestDesc("Tester failed to send 40 consecutive control error packets");
                                        qITest.AddTest(testResult40ControlErr);
                                    }
                                    testResultPPSET.UpdateTestResult(TestResult.PASS);
                                    testResultPPSET.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(Prop28062C.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(testResultPPSET, Prop28062C.GlobalPktIndex, Prop28062C.dStartTime, Prop28062C.dStopTime);
                                    qITest.AddTest(testResultPPSET);
                                    // The 10 V check uses only messages that start from PP_SET up
                                    // to the last message of the phase.
                                    ObjComm.objhelper.validateVR(testResult10V, QIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28062C.dStartTime && x.dStartTime <= QIPhase_CE.qIMsgs.Last().dStartTime), 10.0, 5, true);                                   
                                    qITest.AddTest(testResult10V);
                                }
                                else
                                {
                                    testResultPPSET.UpdateTestResult(TestResult.INCOMPLETE);
                                    testResultPPSET.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.");
                                    qITest.AddTest(testResultPPSET);
                                }
                            }
                            else
                            {
                                testResultRequestPPTX.UpdateTestResult(TestResult.INCOMPLETE);
                                testResultRequestPPTX.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.");
                                qITest.AddTest(testResultRequestPPTX);
                            }
                        }
                        else
                        {
                            testResult100mAPower.UpdateTestResult(TestResult.INCOMPLETE);
                            testResult100mAPower.UpdateTestDesc("Tester failed to apply 100mA load current, Verify the setup and rerun.");
                            qITest.AddTest(testResult100mAPower);
                        }
                    }
                }
                else
                {
                    testResult5V.UpdateTestDesc("Tester failed to send Request_PP_TX, Verify the setup and rerun.");
                    testResult5V.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.AddTest(testResult5V);
                }
            }

            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TestCasesDebugging, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bValidationStatus;
        }

        /// <summary>
        /// Builds the expectation for the FOD wait: one element satisfied by a received data
        /// packet, with prompt text for both the received and the not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> smgselement = new List<StatusMessageElement>();
            StatusMessageElement smgent = new StatusMessageElement(MsgType.ReceiveDataPacket, false, 1, MsgDecodedEnum.PP_TX);
            smgent.strReceivedExpData = "Tester established Communication with BSUT.";
            smgent.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            smgselement.Add(smgent);
            return new StatusMessage(smgselement, 1);
        }

        #endregion "ITestCase interface implementation"
    }
}
