/*
 * Runs one tester session against the BSUT on the COIL_5_35 coil, captures the messages exchanged,
 * and grades the time from a Control Error to the power packet that follows. ExecuteTestcase wraps
 * the run in Start_Service and Stop_Service. Either the operator or waitforvalidMsgs decides when
 * the capture is complete, and the captured messages are then appended to qIvalidationhelpers as a
 * QIvalidationhelper. ValidateTest later reads the first entry of that list and passes it to
 * ValidateSubtest1. ValidateSubtest1 finds the ping, selection and idle phases in the capture and
 * adds one QITestResult per check to the test's result object. In manual mode, ExecuteTestcase
 * also calls ValidateSubtest1 itself right after the capture.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{   
    /// <summary>
    /// 5.3.5.1 TD_Test_16- Time BSUT must wait for Power_Control_Hold_off message - 200mS ~ 240mS after receiving
    /// a Control Error message with Control Error value other than Zero
    /// </summary>
    public class TD_5_3_5_1_Test_16 : iTestCase
    {
        /// <summary>
        /// Tester communication object taken in the constructor; the run steps and every phase and
        /// packet lookup in ValidateSubtest1 go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase; validation reads only the element at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg  ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_3_5_1_Test_16()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Start_Service runs before the selection check, so the Stop_Service at the end is
            // reached whether or not the test is selected.
            ObjComm.Start_Service(testObj.TestId);
            // An unselected test adds no capture, so a later ValidateTest finds the list empty and
            // reports Blank.
            if (testCase.TestResultObject.m_IsSelected)
            {

                string strHostMsg = "Monitor Picoscope application and measure Tpowerpacket to 50% stable value of BSUT .," + Environment.NewLine + "Update Measured values.";

                string strResDef = "Updated Measured Tpowerpacket Time";

                double Tpowerpacket = 0.0;

                //Initialize the test.
                ObjComm.StartTestCase(21, 1, CoilType.COIL_5_35, false, true, true);

                // The Start and Stop interactions have a WaitFor(500) between them; only the Stop
                // call's return value decides whether the prompt or wait below runs.
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.COIL_5_35, true, true);
                ObjComm.WaitFor(500);

                bool findings = ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.COIL_5_35, true, true);
                // When Stop returns false, neither the prompt nor the wait runs, but the messages
                // gathered so far are still captured below.
                if (findings)
                {
                    // Manual mode gives the measurement to the operator through a message box.
                    // Otherwise waitforvalidMsgs watches for the PowerControlHoldOff element built
                    // by AddStatusMsgs16, using the _5_MinutesDelay timing parameter.
                    if (ModuleHelper.IsManualMode)
                        AppFrameWork.FWAppObj.FWHost.ShowMessage(strHostMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs16());
                    // The skip flag turns the result into WARNING; ValidateTest then changes
                    // WARNING into NOT_TESTED instead of validating.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                  
                }
                // Getupdatedmsgs runs whatever findings returned, so a selected test always adds
                // exactly one capture here.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_5_35));
                // Manual mode validates at once against the capture just added, passing the local
                // Tpowerpacket value of 0.0.
                if (ModuleHelper.IsManualMode)
                {
                    QITestResult qitestobj = testCase.TestResultObject;
                    ValidateSubtest1(qitestobj, qIvalidationhelpers[0],Tpowerpacket);
                }
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bRes;
        }
        /// <summary>
        /// Verify Power Control Hold off message send by BSUT after recieving control error message,
        /// And verify BSUT measuring time interval between Control Error Msg and PCH msg for 50% stable Tpowerpacket
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRes = false;
            // The list is empty when ExecuteTestcase skipped the run because the test was not
            // selected.
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult qitestobj = testCase.TestResultObject;
                // A WARNING left by the skip path becomes NOT_TESTED, and no subtests are added.
                if (qitestobj.TestResult == TestResult.WARNING)
                    qitestobj.TestResult = TestResult.NOT_TESTED;
                else
                    ValidateSubtest1(qitestobj, qIvalidationhelpers[0]);

            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.Blank);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return bRes;
        }

        /// <summary>
        /// Builds eight sub-results and adds each checked one to testobj; the selection phase found
        /// first anchors every later phase search. Called from ValidateTest, Tpowerpacket takes its
        /// default of -1.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData, double Tpowerpacket = -1 )
        {
            bool bRes = false;
            QITestResult qitest1 = new QITestResult("5.3.5.1_#16(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult qitest2 = new QITestResult("5.3.5.1_#16(1.b): 11 bit Preamble checking", 2);
            QITestResult qitest3 = new QITestResult("5.3.5.1_#16(1.c): Signal strength packet as first packet", 3);
            QITestResult qitest4 = new QITestResult("5.3.5.1_#16(1.d) : Verify identification packet", 4);
            QITestResult qitest5 = new QITestResult("5.3.5.1_#16(1.e) : Verify configuration packet", 5);
            QITestResult qitest6 = new QITestResult("5.3.5.1_#16(1.f) : Verify Power control hold off", 6);
            QITestResult qitest7 = new QITestResult("5.3.5.1_#16(1.g) : Verify Time Tstart", 7);
            QITestResult qitest8 = new QITestResult("5.3.5.1_#16(3) : Measure Time interval Tpowerpacket  ", 8);
            QIMsg signalstrengthmsg = null;
            QIMsg identificationmsg = null;
            QIMsg configurationmsg = null;
            QIMsg powercontrolholdOffmsg = null;
            QIMsg Control_Error = null;
            QIMsg powertransferpacket = null;
            // Looks for the Singleldt phase carrying IDTPKT_0x40. When it is null, none of the
            // later phases can be located, so qitest1 alone is reported, as Blank.
            QIPhaseControl qIPhase2 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Singleldt, 0, 3, MsgType.IDTPKT_0x40);
            if (qIPhase2 != null)
            {
                // The Digital_Ping phase before the selection phase, found through its index. Both
                // the signal strength packet and the Control Error that starts the timing come
                // from it.
                QIPhaseControl qIPhase1 = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Digital_Ping, qIPhase2.index);
                signalstrengthmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase1, MsgType.SignalStrength, 1);
                Control_Error = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase1, MsgType.CTLERRPKT_0x41, 1);
                // The 40 matches the 40 mS named in qitest1's label.
                m_ObjComm.objhelper.ValidatepingPhase(qitest1, qIPhase1, 40, 0.25);
                // Sub-results are added in the order 1, 3, 2, then 4 to 6, 7 and 8, not in their
                // numbered order.
                testobj.AddTest(qitest1);

                if (signalstrengthmsg != null)
                    qitest3.UpdateTestResult(TestResult.Compliance);
                else
                {
                    qitest3.UpdateTestResult(TestResult.Blank);
                    qitest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                testobj.AddTest(qitest3);

                // Verify 11 bit preamble
                m_ObjComm.objhelper.ValidatePreamble(qitest2, qIPhase2, 11);
                testobj.AddTest(qitest2);

                // Verify Identification packet of BSUT
                List<MsgType> lstMsgtype = new List<MsgType>() { MsgType.Identification, MsgType.Configuration, MsgType.PowerControlHoldOff };
                // Identification, Configuration and PowerControlHoldOff must appear in the
                // selection phase. Only when this check returns true are the packets read and
                // qitest4 to qitest6 added; qitest7 is added either way.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qitest7, qIPhase2, lstMsgtype, 15.0))
                {
                    identificationmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase2, MsgType.Identification, 1);
                    configurationmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase2, MsgType.Configuration, 1);
                    powercontrolholdOffmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase2, MsgType.PowerControlHoldOff, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(qitest4, identificationmsg, 0, -1, -1, 0);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(qitest5, configurationmsg, 0, 0, -1, -1, -1, -1, -1, -1);
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(qitest6, powercontrolholdOffmsg, -1);
                    testobj.AddTest(qitest4);
                    testobj.AddTest(qitest5);
                    testobj.AddTest(qitest6);
                }
                testobj.AddTest(qitest7);
                // Searches for the Idle phase starting from the selection phase's index. Finding
                // it counts as the BSUT detaching; if it is missing, qitest8 becomes Blank.
                QIPhaseControl qIPhase5 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Idle, qIPhase2.index, 0, MsgType.IDTPKT_0x40);
                if (qIPhase5 != null)
                {
                    powertransferpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase5, MsgType.GeneralRequest, 1);
                    // Measures from the Control Error in the ping phase to the GeneralRequest
                    // packet in the idle phase; the limits below are in seconds.
                    double dTime = ObjComm.objhelper.Get50perStabletime(Control_Error, powertransferpacket, false, false);

                    // Both bounds are exclusive. A time of 0.220 is Compliance, while exactly
                    // 0.201, exactly 0.239 or 0.250 are FAIL.
                    if (dTime > 0.201 && dTime < 0.239)
                        qitest8.UpdateTestResult(TestResult.Compliance);
                    else
                        qitest8.UpdateTestResult(TestResult.FAIL);

                    // The description is written for both outcomes, so the measured value appears
                    // in the report whether the check passed or failed.
                    qitest8.UpdateTestDesc(" Time interval (Tpowerpacket) of AC signal is " + ModuleHelper.FormatTime(dTime, Units.MilliSeconde) + "Limit [201ms ~ 239ms]", -1);
                    testobj.AddTest(qitest8);
                }
                else {
                    qitest8.UpdateTestResult(TestResult.Blank);
                    qitest8.UpdateTestDesc("BSUT failed to detach, Verify capture and confirm failure.", -1);
                    testobj.AddTest(qitest8);
                }
            }
            else
            {
                qitest1.UpdateTestResult(TestResult.Blank);
                qitest1.UpdateTestDesc("Tester failed to send PCH data packet, Verify the setup and rerun", -1);
                testobj.AddTest(qitest1);
            }
            return bRes;
        }

        /// <summary>
        /// Status set for waitforvalidMsgs with a single PowerControlHoldOff element. Its two texts
        /// tell the operator whether that packet has arrived yet.
        /// </summary>
        public StatusMessage AddStatusMsgs16()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1)
            {
                strReceivedExpData = "Tester sent Power_Control_Hold_off message.",
                strNotreceivedExpData = "Tester yet to send Power_Control_Hold_off message, please adjust the coil !"
            };
            statusMsgElements.Add(statusMsgElement);

            return new StatusMessage(statusMsgElements, 1);
        }
    }
}
