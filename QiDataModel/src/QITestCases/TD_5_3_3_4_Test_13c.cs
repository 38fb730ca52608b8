/*
 * Runs one compliance case for the negotiated-identification scenario and grades what the tester
 * captured. ExecuteTestcase starts the service, configures and starts the scenario, then either
 * asks the operator for a measured Tcountlow (manual mode) or waits for a Configuration status
 * message (automatic mode). It then stores the captured messages in qIvalidationhelpers. Manual
 * mode validates at once inside ExecuteTestcase; automatic mode leaves validation to ValidateTest,
 * which reads the stored capture and so must run after ExecuteTestcase. ValidateSubtest4 walks the
 * capture's phases from identification back to ping and forward to power termination, adding up to
 * eight subtests to the shared QITestResult.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test 13(c): the same flow as 13(b) for the negotiated-identification scenario, expecting a
    /// configuration count field of 2.
    /// </summary>
    public class TD_5_3_3_4_Test_13c : iTestCase
    {
        #region Constructor
        /// <summary>
        /// Every instance takes its comm object from QI_TesterCommCfg.GetTesterCommCfgObject and
        /// starts with an empty capture list, so calling ValidateTest first in automatic mode
        /// reports NOT_EXECUTED.
        /// </summary>
        public TD_5_3_3_4_Test_13c()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Must be set before ExecuteTestcase, which reads TestId and TestResultObject through it;
        /// a null value makes the first of those reads throw.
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
        /// <summary>
        /// This property and m_ObjComm are the same field, so ValidateSubtest4 uses the same object
        /// whichever name it reaches the helpers through.
        /// </summary>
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
        /// Both validation paths read only index 0 of this list, so assigning a list that already
        /// holds a capture changes what gets validated.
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;
        #endregion COnstructusion
        #region Test case
        /// <summary>
        /// Always returns false; results go to testCase.TestResultObject. The service is stopped
        /// even when the test is not selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            m_ObjComm.Start_Service(testObj.TestId, null, false, 95);

            // An unselected test stores no capture, so a later ValidateTest in automatic mode
            // reports NOT_EXECUTED unless an earlier run already stored one.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Shown to the operator only in manual mode, as the prompt for the measured
                // Tcountlow.
                string strInfotext = "Monitor Picoscope application and measure Tcountlow to 50% stable value of BSUT .," + Environment.NewLine
                  + "Update Measured values.";
                string TestSetupMessage = "Updated Measured Tcountlow Time";
                // In manual mode the operator's measured time (in s) is the Tcountlow validated.
                double dTCountLowTime = 0;
                m_ObjComm.WaitFor(500);

                // Selects the negotiated-identification scenario, which is the only difference in
                // flow from 13(b).
                m_ObjComm.StartTestCase((int)Section5TestCaseNumber.Power_transfer_Phase, (int)Unit_Test_list.Power_transmitter_ping_phase__Entering_into_Identification_and_Configuration_phase__negotiated_Identification_phase, CoilType.WPC, false, true, true);

                // The setup result is not checked; only the StartTest result below decides whether
                // the run prompts or waits.
                m_ObjComm.Pol_UserInteractions(TestAction.SetupInitialDevice, CoilType.WPC, true, true);
                m_ObjComm.WaitFor(500);
                // When StartTest fails, neither the prompt nor the wait happens, yet the capture
                // is still stored and, in manual mode, validated with a Tcountlow of 0.
                bool bResult = m_ObjComm.Pol_UserInteractions(TestAction.StartTest, CoilType.WPC, true, true);  //Start test
                if (bResult)
                {
                    if (ModuleHelper.IsManualMode == true)
                    {
                        FWAppObj.FWHost.ShowMessage(strInfotext, testObj.TestCaseEnum.ToString(), Istextboxrequired: true);
                        // The entry is read in seconds. Typing 0.215 passes Subtest8. Typing 215,
                        // or text that does not parse (which leaves 0), gives NotQualified.
                        double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dTCountLowTime);
                    }
                    else
                    {
                        // Blocks until the Configuration element from AddStatusMsgs13c is met or
                        // the three-minute limit passes; the return value is ignored, so
                        // validation runs on whatever was captured.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs13c());
                    }

                    // The skip result is NotQualified so that ValidateTest can turn it into
                    // NOT_TESTED; in manual mode ValidateSubtest4 still runs just below on the
                    // same result object.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NotQualified);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", (int)TestDescription.informationDescription);
                    }
                }

                // Appended on every run while validation reads index 0, so only the first capture
                // is ever checked.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                // Manual mode validates here because ValidateTest does nothing in manual mode and
                // has no access to the operator's value.
                if (ModuleHelper.IsManualMode == true)
                {
                    QITestResult TestResultObj = testCase.TestResultObject;
                    ValidateSubtest4(TestResultObj, qIvalidationhelpers[(int)0], dTCountLowTime);
                }

            }
            // Runs on every path, including unselected tests and failed starts, pairing the
            // Start_Service call at the top.
            m_ObjComm.Stop_Service(testObj.TestId);
            return result;
        }
        #endregion
        #region Validation
        /// <summary>
        /// Always returns false; results are written to testCase.TestResultObject. In manual mode
        /// it changes nothing, since ExecuteTestcase has already validated.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (ModuleHelper.IsManualMode == false)
            {
                // An empty list means ExecuteTestcase never reached the point where the capture is
                // stored, for example because the test was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult TestResultObj = testCase.TestResultObject;
                    // A NotQualified result here means the test was skipped during execution, so
                    // it becomes NotTested.
                    if (TestResultObj.TestResult == TestResult.NotQualified)
                    {
                        // Assigned directly, so the "Testcase is skipped" description set during
                        // execution stays with the NOT_TESTED result.
                        TestResultObj.TestResult = TestResult.NOT_TESTED;
                    }
                    else
                        ValidateSubtest4(TestResultObj, qIvalidationhelpers[(int)0], -1);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)TestDescription.errorDescription);
                }
            }

            return result;
        }

        /// <summary>
        /// Same checks as 13(b) except that the configuration count expected is 2. Unlike 13(b),
        /// Subtest3 records no packet timing.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QipktData, double Tcountlow = -1)
        {
            // Never set to true, so every path returns false.
            bool truncated = false;

            QITestResult Subtest1 = new QITestResult("5.3.3.4_#13(c)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", (int)ComplianceSubtestEnum.Step1);
            QITestResult Subtest2 = new QITestResult("5.3.3.4_#13(c)(1.b): 11 bit Preamble checking", (int)ComplianceSubtestEnum.Step2);
            QITestResult Subtest3 = new QITestResult("5.3.3.4_#13(c)(1.c): Signal strength packet as first packet", (int)ComplianceSubtestEnum.Step3);
            QITestResult Subtest4 = new QITestResult("5.3.3.4_#13(c)(1.d) : Verifying Identification Packet", (int)ComplianceSubtestEnum.Step4);
            QITestResult Subtest5 = new QITestResult("5.3.3.4_#13(c)(1.e) : Verifying PowerControl Holdoff time Packet", (int)ComplianceSubtestEnum.Step5);
            QITestResult Subtest6 = new QITestResult("5.3.3.4_#13(c)(1.f) : Verifying Configuration Packet", (int)ComplianceSubtestEnum.Step6);
            QITestResult Subtest7 = new QITestResult("5.3.3.4_#13(c)(1.g) : Verify Time Tstart", (int)ComplianceSubtestEnum.Step7);
            QITestResult Subtest8 = new QITestResult("5.3.3.4_#13(c)(3) : Verify time T_Packettiming", (int)ComplianceSubtestEnum.Step3);

            // DigitalPing comes from the ping phase and PowerTermination from the termination
            // phase; together they bound the automatic Tcountlow measurement.
            QIMsg DigitalPing = null, Signalstrength = null, Identification = null, PowerTermination = null;

            // Without an identification/configuration phase, only Subtest1 is added, marked as not
            // executed.
            QIPhaseControl temp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Iden_and_Config, 0, 3);
            if (temp != null)
            {
                // Steps back to the ping phase that preceded the identification phase that was
                // found.
                temp = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Pinging, temp.index);

                // May be null; the Tcountlow step later checks for that before measuring.
                DigitalPing = m_ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Digital_Ping, 1);

                // Subtest1 is added first and the remaining subtests follow in number order, so
                // the report lists them 1 to 8.
                m_ObjComm.objhelper.ValidatepingPhase(Subtest1, temp, 40, 0.25);
                testobj.AddTest(Subtest1);
                // Signal strength is looked up in the ping phase, not in the identification phase.
                Signalstrength = ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.SignalStrength, 1);
                if (Signalstrength != null)
                    Subtest3.UpdateTestResult(TestResult.Qualified);
                else
                {
                    Subtest3.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Subtest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)TestDescription.errorDescription);
                }
                //Identification and configuration Phase
                temp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Iden_and_Config, temp.index, 0);
                // temp was just replaced by the identification phase found from the ping phase's
                // index. This lookup, the preamble and packet checks, and the termination search
                // below all use it.
                Identification = m_ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Identification, 1);

                //preamble

                m_ObjComm.objhelper.ValidatePreamble(Subtest2, temp, (int)PreambleList.Strength_mS_signal_packet);
                // Subtest2 carries the preamble result, checked on the identification phase
                // against the Strength_mS_signal_packet entry of PreambleList.
                testobj.AddTest(Subtest2);
                testobj.AddTest(Subtest3);

                m_ObjComm.objhelper.VerifyIdentificationPacket(Subtest4, ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Identification, 1));
                m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(Subtest5, ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.PowerControlHoldOff, 1), 100);
                // A count field of 2 is expected, matching the negotiated case and its status
                // message.
                m_ObjComm.objhelper.VerifyConfigurationPacket(Subtest6, ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Configuration, 1), 2);
                testobj.AddTest(Subtest4);
                testobj.AddTest(Subtest5);
                testobj.AddTest(Subtest6);
                //Verify time between signal strength packet and configuration packet

                if (Identification != null && Signalstrength != null)
                {
                    // The difference is in seconds; the pass window is 14.75-15.25 ms inclusive,
                    // and outside it the result is NotExecuted.
                    double dStart = Identification.dStartheaderTime - Signalstrength.dStopTime;

                    // For example, a signal strength packet ending at 1.2000 s and an
                    // identification header at 1.2149 s give 0.0149 s, which qualifies; a header
                    // at 1.2160 s gives 0.0160 s and is NotExecuted.
                    if ((dStart < 0.01475) || (dStart > 0.01525))
                        Subtest7.UpdateTestResult(TestResult.NOT_EXECUTED);
                    else
                        Subtest7.UpdateTestResult(TestResult.Qualified);


                    // The description is written whether or not T_start qualified, with the
                    // measured seconds formatted in milliseconds.
                    Subtest7.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(dStart, Units.MILLISECOND) + " Limit [14.75ms ~ 15.25ms]");
                    // The timing map spans from the signal strength packet's end to the
                    // identification header, indexed at the signal strength packet.
                    ModuleHelper.Map_TestResult_Index_Timing(Subtest7, Signalstrength.GlobalPktIndex, Signalstrength.dStopTime, Identification.dStartheaderTime);
                    testobj.AddTest(Subtest7);
                }
                else
                {
                    // Reached when either packet is missing, even if the other one was found.
                    Subtest7.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Subtest7.UpdateTestDesc("TPR unable to send Identification or configuration packet, verify setup and re-run again.", (int)TestDescription.errorDescription);
                    testobj.AddTest(Subtest7);
                }

                // The termination search starts from the identification phase's index rather than
                // from 0.
                temp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Termination, temp.index, 0);
                if (temp != null)
                {
                    // Stays 0 in automatic mode when either packet is missing, so Subtest8 then
                    // becomes NotQualified with a reported 0 ms.
                    double pingduration = 0;

                    // May be null even when the termination phase itself was found.
                    PowerTermination = ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Power_Termination, 1);

                    if (ModuleHelper.IsManualMode == true)
                    {
                        // The manual value is used even when the capture lacks the ping or
                        // termination packet; a caller relying on the default of -1 gets
                        // NotQualified.
                        pingduration = Tcountlow;
                    }
                    else if (DigitalPing != null && PowerTermination != null)
                    {
                        // Automatic mode derives Tcountlow from the digital ping and the
                        // termination packet in the capture.
                        pingduration = ObjComm.objhelper.Get50perStabletime(DigitalPing, PowerTermination);

                    }

                    // The comparison is half-open, in seconds: 0.201 s passes, 0.239 s fails.
                    if (pingduration >= .201 && pingduration < .239)
                    {
                        Subtest8.UpdateTestResult(TestResult.Qualified);
                    }
                    else
                    {
                        Subtest8.UpdateTestResult(TestResult.NotQualified);
                    }

                    // Set on both outcomes, so a failing report still shows the measured interval.
                    Subtest8.UpdateTestDesc(" Time interval (Tcountlow) of AC signal is " + ModuleHelper.FormatTime(pingduration, Units.MILLISECOND) + "Limit [201ms ~ 239ms]");
                    // The measurement and timing map are recorded only when both the ping and
                    // termination packets were found.
                    if (DigitalPing != null && PowerTermination != null)
                    {
                        // Records Tcountlow in seconds against the ping's start time, adding it to
                        // the comm object's measurement list.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tcountlow", DigitalPing.dStartTime.ToString(), pingduration.ToString(), Measurement_Unit.s, "None"));

                        ModuleHelper.Map_TestResult_Index_Timing(Subtest8, DigitalPing.GlobalPktIndex, DigitalPing.dStartTime, PowerTermination.dStopTime);
                    }
                    testobj.AddTest(Subtest8);
                }
                else
                {
                    // A missing termination phase counts as NotQualified rather than NOT_EXECUTED,
                    // and no Tcountlow is measured or recorded.
                    Subtest8.UpdateTestResult(TestResult.NotQualified);
                    Subtest8.UpdateTestDesc("BSUT could not terminate power.", (int)TestDescription.errorDescription);
                    testobj.AddTest(Subtest8);
                }
            }
            else
            {
                // With no identification phase, Subtest2 through Subtest8 never reach the report.
                Subtest1.UpdateTestResult(TestResult.NOT_EXECUTED);
                Subtest1.UpdateTestDesc("BSUT could not enter into Identificaiton and Configuration Phase, verify setup and re-run", (int)TestDescription.errorDescription);
                testobj.AddTest(Subtest1);
                return truncated;
            }


            return truncated;
        }
        #endregion
        #region
        /// <summary>
        /// Completion condition: a single Configuration message from the tester.
        /// </summary>
        public StatusMessage AddStatusMsgs13c()
        {
            // The element's two texts are the ones shown once the message is received and while it
            // is still awaited.
            List<StatusMessageElement> listElement = new List<StatusMessageElement>();
            StatusMessageElement obj = new StatusMessageElement(MsgType.Configuration, false, 1);
            // The count of 2 named here is checked by VerifyConfigurationPacket during validation,
            // which expects the same value.
            obj.strReceivedExpData = "Tester sent Configuration message with count field 2.";
            obj.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";

            listElement.Add(obj);

            return new StatusMessage(listElement, 3);
        }
        #endregion
    }

}
