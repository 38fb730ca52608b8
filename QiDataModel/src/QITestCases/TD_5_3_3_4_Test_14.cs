/*
 * Runs the case in which the transmitter should reach power transfer with zero-valued control
 * errors, then grades the capture. ExecuteTestcase starts the service and the scenario. In
 * automatic mode it waits for a ControlError message; in manual mode it shows an instruction and
 * adds a power-transfer subtest itself. The capture is stored in qIvalidationhelpers and validated
 * by ValidateSubtest5, at once in manual mode or later through ValidateTest in automatic mode.
 * ValidateSubtest5 finds the first power transfer phase, steps back to its ping phase and forward
 * to identification, and adds seven subtests to the shared QITestResult.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test 14: the transmitter must reach power transfer with control error packets of value zero.
    /// There are no hold-off or Tcountlow checks.
    /// </summary>
    public class TD_5_3_3_4_Test_14 : iTestCase
    {
        #region Constructor
        /// <summary>
        /// Each instance takes the comm object from GetTesterCommCfgObject and begins with no
        /// capture, so an automatic-mode ValidateTest before ExecuteTestcase reports NOT_EXECUTED.
        /// </summary>
        public TD_5_3_3_4_Test_14()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Must be assigned before ExecuteTestcase, which reads TestId and TestResultObject through
        /// it.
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
        /// Validation reads index 0 only, while every ExecuteTestcase run appends one more capture.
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
        public bool ExecuteTestcase()
        {
            // Never changed, so ExecuteTestcase always returns false; the outcome lives in
            // testCase.TestResultObject.
            bool result = false;
            // Started before the selection check and stopped at the end, so unselected tests also
            // start and stop the service.
            m_ObjComm.Start_Service(testObj.TestId, null, false, 95);

            // Unselected tests store no capture, which makes an automatic-mode ValidateTest report
            // NOT_EXECUTED if nothing was stored before.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Shown only in manual mode; no text box is requested and nothing from the
                // response is read.
                string strInfotext = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase with Control Error Packets  ," + Environment.NewLine
                   + "Update FAIL Either if not entered into Power Transfer Phase else PASS";
                string TestSetupMessage = "FAIL if BSUT not entered into Power Transfer Phase with Atlest 3 Control Error Packets having value 0's else Pass";

                m_ObjComm.WaitFor(500);

                m_ObjComm.StartTestCase((int)Section5TestCaseNumber.Power_transfer_Phase, (int)Unit_Test_list.Power_transmitter_ping_phase__Entering_into_Power_Transfer_Phase_with_d_Control_errors_and_Control_Error_values_to_0x00, CoilType.WPC, false, true, true);

                m_ObjComm.Pol_UserInteractions(TestAction.SetupInitialDevice, CoilType.WPC, true, true);
                m_ObjComm.WaitFor(500);
                // A failed start skips both the instruction and the wait, but the capture is still
                // stored and, in manual mode, validated.
                bool bResult = m_ObjComm.Pol_UserInteractions(TestAction.StartTest, CoilType.WPC, true, true);  //Start test
                if (bResult)
                {
                    if (ModuleHelper.IsManualMode == true)
                    {
                        FWAppObj.FWHost.ShowMessage(strInfotext, testObj.TestCaseEnum.ToString());
                        // Manual mode records the power transfer subtest before validation, and
                        // ValidateSubtest5 adds its own Step7 result as well.
                        QITestResult subObj = new QITestResult("5.3.3.1_#14(3) : Verify Power Transfer phase", (int)ComplianceSubtestEnum.Step1);
                        subObj.UpdateTestDesc("BSUT entered into Power Transfer phase.", (int)TestDescription.errorDescription);
                        testCase.TestResultObject.AddTest(subObj);
                    }
                    else
                    {
                        // Blocks until the ControlError element from AddStatusMsgs14 is met or
                        // three minutes pass; the outcome is not checked before validation.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs14());
                    }

                    // NotQualified marks the skip so that ValidateTest can report NOT_TESTED; in
                    // manual mode ValidateSubtest5 still runs right after.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NotQualified);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", (int)TestDescription.informationDescription);
                    }
                }

                // Appended on every run; both validation paths read index 0, so a repeated run on
                // the same instance grades the first capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                if (ModuleHelper.IsManualMode == true)
                {
                    QITestResult TestResultObj = testCase.TestResultObject;
                    // Unlike 13(b) and 13(c), there is no manual measurement to pass in.
                    ValidateSubtest5(TestResultObj, qIvalidationhelpers[(int)0]);
                }
            }
            // Runs on every path, pairing the Start_Service call at the top.
            m_ObjComm.Stop_Service(testObj.TestId);
            return result;
        }
        #endregion
        #region Validation
        /// <summary>
        /// Only automatic mode validates here; in manual mode it returns without changes, since
        /// ExecuteTestcase has already validated. The return value is always false.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult TestResultObj = testCase.TestResultObject;
                    // NotQualified is treated as the skip marker set during execution and becomes
                    // NOT_TESTED without validation.
                    if (TestResultObj.TestResult == TestResult.NotQualified)
                    {
                        TestResultObj.TestResult = TestResult.NOT_TESTED;
                    }
                    else
                        ValidateSubtest5(TestResultObj, qIvalidationhelpers[(int)0]);
                }
                else
                {
                    // No capture was stored, so there is nothing to grade.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)TestDescription.errorDescription);
                }
            }

            return result;
        }

        /// <summary>
        /// Anchors on a power transfer phase instead of an identification phase, because reaching
        /// power transfer is the point of this test.
        /// </summary>
        public bool ValidateSubtest5(QITestResult testobj, QIvalidationhelper QipktData)
        {
            // Never set to true; every path returns false.
            bool truncated = false;


            QITestResult Subtest1 = new QITestResult("5.3.3.4_#14(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", (int)ComplianceSubtestEnum.Step1);
            QITestResult Subtest2 = new QITestResult("5.3.3.4_#14(1.b): 11 bit Preamble checking", (int)ComplianceSubtestEnum.Step2);
            QITestResult Subtest3 = new QITestResult("5.3.3.4_#14(1.c): Signal strength packet as first packet", (int)ComplianceSubtestEnum.Step3);
            QITestResult Subtest4 = new QITestResult("5.3.3.4_#14(1.d) : Verifying Identification Packet", (int)ComplianceSubtestEnum.Step4);
            QITestResult Subtest5 = new QITestResult("5.3.3.4_#14(1.e) : Verifying Configuration Packet", (int)ComplianceSubtestEnum.Step5);
            QITestResult Subtest6 = new QITestResult("5.3.3.4_#14(1.f) : Verify Time Tstart", (int)ComplianceSubtestEnum.Step6);
            // Subtest7 grades reaching power transfer; in manual mode ExecuteTestcase has already
            // added a similar entry under Step1.
            QITestResult Subtest7 = new QITestResult("5.3.3.4_#14(3) : Verify Power Transfer phase", (int)ComplianceSubtestEnum.Step7);


            QIMsg DigitalPing = null, Signalstrength = null, Identification = null, controlError = null;


            // Reaching power transfer is required; without it, only Subtest1 is reported.
            QIPhaseControl temp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
            if (temp != null)
            {
                // Steps back to the ping phase that precedes the power transfer phase, so the ping
                // and signal strength checks belong to the attempt that reached power transfer.
                temp = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Pinging, temp.index);
                DigitalPing = m_ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Digital_Ping, 1);

                // Subtest1 is added first and the rest follow in number order, giving a report
                // from 1 to 7.
                m_ObjComm.objhelper.ValidatepingPhase(Subtest1, temp, 40, 0.25);
                testobj.AddTest(Subtest1);

                Signalstrength = ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.SignalStrength, 1);
                // Unlike 13(c), the signal strength packet's start and stop times are mapped to
                // Subtest3 as well as qualifying it.
                if (Signalstrength != null)
                {
                    Subtest3.UpdateTestResult(TestResult.Qualified);
                    ModuleHelper.Map_TestResult_Index_Timing(Subtest3, Signalstrength.GlobalPktIndex, Signalstrength.dStartTime, Signalstrength.dStopTime);
                }
                else
                {
                    Subtest3.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Subtest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)TestDescription.errorDescription);
                }
                //Identification and configuration Phase
                temp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Iden_and_Config, temp.index, 2);

                // temp was just reassigned by a search for the identification phase from the ping
                // phase's index, passing 2 where the Tcountlow cases pass 0. It then serves the
                // preamble and packet lookups.
                Identification = m_ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Identification, 1);

                //preamble
                m_ObjComm.objhelper.ValidatePreamble(Subtest2, temp, (int)PreambleList.Strength_mS_signal_packet);
                // Subtest2 holds the preamble result checked on that identification phase against
                // the Strength_mS_signal_packet entry.
                testobj.AddTest(Subtest2);
                testobj.AddTest(Subtest3);


                // Subtest4 gets its own lookup of the identification packet rather than the
                // Identification variable, which the T_start step uses.
                m_ObjComm.objhelper.VerifyIdentificationPacket(Subtest4, ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Identification, 1));
                // The extra arguments are the configuration field expectations passed to the
                // helper; -1 appears where 13(b) and 13(c) pass a single count value.
                m_ObjComm.objhelper.VerifyConfigurationPacket(Subtest5, ObjComm.objhelper.GetExpectedPacketfromPhase(temp, MsgType.Configuration, 1), -1, -1, 0, 1, 3, 255);
                testobj.AddTest(Subtest4);
                testobj.AddTest(Subtest5);

                if (Identification != null && Signalstrength != null)
                {
                    // In seconds: a signal strength packet ending at 2.000 s and an identification
                    // header at 2.015 s give 0.015 s, which qualifies; 0.0146 s would be
                    // NotExecuted.
                    double dStart = Identification.dStartheaderTime - Signalstrength.dStopTime;

                    // A value outside the 14.75-15.25 ms window is recorded as NotExecuted.
                    if ((dStart < 0.01475) || (dStart > 0.01525))
                        Subtest6.UpdateTestResult(TestResult.NOT_EXECUTED);
                    else
                        Subtest6.UpdateTestResult(TestResult.Qualified);


                    // Written on both outcomes, with the measured time shown in milliseconds.
                    Subtest6.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(dStart, Units.MILLISECOND) + " Limit [14.75ms ~ 15.25ms]");
                    // The timing map runs from the signal strength packet's end to the
                    // identification header, at the signal strength packet's index.
                    ModuleHelper.Map_TestResult_Index_Timing(Subtest6, Signalstrength.GlobalPktIndex, Signalstrength.dStopTime, Identification.dStartheaderTime);
                    testobj.AddTest(Subtest6);
                }
                else
                {
                    // Reached when either packet is missing, so T_start cannot be measured.
                    Subtest6.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Subtest6.UpdateTestDesc("TPR unable to send Identification or configuration packet, verify setup and re-run again.", (int)TestDescription.errorDescription);
                    testobj.AddTest(Subtest6);
                }

                // Repeats the lookup on line 702 with the same arguments from index 0, so this
                // cannot be null inside this branch and Subtest7 always qualifies here.
                temp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);

                if (temp != null)
                {
                    Subtest7.UpdateTestResult(TestResult.Qualified);
                }
                else
                {
                    Subtest7.UpdateTestResult(TestResult.NotQualified);
                    Subtest7.UpdateTestDesc("BSUT couldnot transmitt at least 3 control error packets", (int)TestDescription.errorDescription);
                }
                // Subtest7 is added on both branches of the check above.
                testobj.AddTest(Subtest7);
            }
            else
            {
                // Without a power transfer phase nothing past Subtest1 is examined, so Subtest2
                // through Subtest7 are absent from the report.
                Subtest1.UpdateTestResult(TestResult.NOT_EXECUTED);
                Subtest1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase, verify setup and re-run", (int)TestDescription.errorDescription);
                testobj.AddTest(Subtest1);
                return truncated;
            }

            return truncated;
        }
        #endregion

        /// <summary>
        /// The test is complete once a Control_Error message is seen, which means power transfer
        /// has been entered.
        /// </summary>
        public StatusMessage AddStatusMsgs14()
        {
            // Builds the single-element completion condition for waitforvalidMsgs; its texts are
            // shown while the ControlError message is awaited and once it arrives.
            List<StatusMessageElement> listElement = new List<StatusMessageElement>();
            StatusMessageElement obj = new StatusMessageElement(MsgType.ControlError, false, 1);
            obj.strReceivedExpData = "Tester entered Power Transfer Phase.";
            obj.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";

            listElement.Add(obj);

            return new StatusMessage(listElement, 3);
        }
    }
}
