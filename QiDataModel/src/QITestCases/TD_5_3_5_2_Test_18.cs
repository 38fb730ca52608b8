/*
 * Runs a tester session on COIL_5_35 and measures how long the BSUT keeps the power signal after
 * the Configuration packet, accepting 8 to 24.028 seconds. ExecuteTestcase wraps the run in
 * Start_Service and Stop_Service, waits for the operator or for the ControlError status from
 * AddStatusMsgs18, and appends the capture to qIvalidationhelpers. ValidateTest passes the first
 * capture to ValidateSubtest3. ValidateSubtest3 walks the phases in order: a first power transfer
 * phase as a gate, the digital ping before it, selection, power transfer again, then idle. It
 * grades the time from the Configuration header to the idle phase's GeneralRequest packet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// 5.3.5.2 TD_Test_18- Time differance between ConfigurationPacket and removing the BSUT from charging surface
    /// </summary>
    public class TD_5_3_5_2_Test_18 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase; validation reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg  ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_3_5_2_Test_18()
        {
            m_ObjComm =QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Runs before the selection check, so Stop_Service at the end is always paired with
            // it.
            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                string strHostMsg = "Monitor Picoscope application and measure first edge of the header byte of the Configuration Packet to detach," 
                                    + Environment.NewLine + "Update Measured values.";

                //Initialize the test.
                ObjComm.StartTestCase(22, 3, CoilType.COIL_5_35, false, true, true);

                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.COIL_5_35, true, true);
                ObjComm.WaitFor(500);
                // The Stop call's return value is ignored, so the prompt or the wait below always
                // follows.
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.COIL_5_35, true, true);
                // In manual mode the operator times it by hand, from the Configuration header edge
                // to detach. Otherwise waitforvalidMsgs waits for the ControlError element from
                // AddStatusMsgs18.
                if (ModuleHelper.IsManualMode)
                    AppFrameWork.FWAppObj.FWHost.ShowMessage(strHostMsg,testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                else
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs18());
                // A skip marks the result WARNING, which ValidateTest turns into NOT_TESTED.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                // A capture is appended every time a selected test runs.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,CoilType.COIL_5_35));
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bRes;
        }
        /// <summary>
        /// Verify the time difference between the configuration packet from BSUT and BSUT removing the power signal (between power transfer and idle phase),
        /// Time must be >=8 Seconds and <=24.028s
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRes = false;
            // An empty list, left when the test was not selected, gives a Blank result with the
            // re-run message.
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult qitestobj = testCase.TestResultObject;
                // A WARNING from the skip path becomes NOT_TESTED, and no subtests are added.
                if (qitestobj.TestResult == TestResult.WARNING)
                    qitestobj.TestResult = TestResult.NOT_TESTED;
                else
                    ValidateSubtest3(qitestobj, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.Blank);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return bRes;
        }

        /// <summary>
        /// Reuses qIPhase2 for several phases in turn. Each search starts from the index of the
        /// phase found before it, so the order of these reassignments decides which phases are
        /// compared. qitest7 and qitest9 carry the numbers 6 and 8.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bRes = false;
            QITestResult qitest1 = new QITestResult("TD 5_3_5_2_#18(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult qitest2 = new QITestResult("TD 5_3_5_2_#18(1.b): 11 bit Preamble checking", 2);
            QITestResult qitest3 = new QITestResult("TD 5_3_5_2_#18(1.c): Signal strength packet as first packet", 3);
            QITestResult qitest4 = new QITestResult("TD 5_3_5_2_#18(1.d) : Verify identification packet", 4);
            QITestResult qitest5 = new QITestResult("TD 5_3_5_2_#18(1.e) : Verify configuration packet", 5);
            QITestResult qitest7 = new QITestResult("TD 5_3_5_2_#18(1.g) : Verify Time Tstart", 6);
            QITestResult qitest9 = new QITestResult("TD  5_3_5_2_#18(1.i) : Verifying recieved power packet exactly 24 seconds after Configuration packet", 8);
            QIMsg signalstrengthmsg = null;
            QIMsg identificationmsg = null;
            QIMsg configurationmsg = null;

            // This first power transfer search, from index 0, only acts as a gate. Without it,
            // qitest1 alone is reported, as Blank.
            QIPhaseControl qIPhase2 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.IDTPKT_0x40);
            if (qIPhase2 != null)
            {
                // The Digital_Ping phase before that power transfer phase; it supplies the signal
                // strength packet and the ping timing check.
                QIPhaseControl qIPhase1 = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Digital_Ping, qIPhase2.index);
                signalstrengthmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase1, MsgType.SignalStrength, 1);
                m_ObjComm.objhelper.ValidatepingPhase(qitest1, qIPhase1, 40, 0.25);
                testobj.AddTest(qitest1);

                if (signalstrengthmsg != null)
                    qitest3.UpdateTestResult(TestResult.Compliance);
                else
                {
                    qitest3.UpdateTestResult(TestResult.Blank);
                    qitest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                testobj.AddTest(qitest3);

                // Get Selection Phase and Verify 11 bit preamble
                qIPhase2 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Singleldt, qIPhase1.index, 0, MsgType.IDTPKT_0x40);
                m_ObjComm.objhelper.ValidatePreamble(qitest2, qIPhase2, 11);
                testobj.AddTest(qitest2);

                // Verify Identification packet of BSUT
                List<MsgType> lstMsgtype = new List<MsgType>() { MsgType.Identification, MsgType.Configuration };
                // When this check returns false, configurationmsg stays null, qitest4 and qitest5
                // are not added, and qitest9 later becomes Blank.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qitest7, qIPhase2, lstMsgtype, 15.0))
                {
                    identificationmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase2, MsgType.Identification, 1);
                    configurationmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase2, MsgType.Configuration, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(qitest4, identificationmsg, 0, -1, -1, 0);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(qitest5, configurationmsg, 0, 0, -1, -1, -1, -1, -1, -1);
                    testobj.AddTest(qitest4);
                    testobj.AddTest(qitest5);
                }
                testobj.AddTest(qitest7);
                // Searches for the power transfer phase that follows the selection phase, from the
                // selection phase's index.
                qIPhase2 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIPhase2.index, 0, MsgType.IDTPKT_0x40);
                // Without that Power_Transfer phase there is no Idle phase to search, and no power
                // packet is found.
                if (qIPhase2 != null)
                    qIPhase2 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Idle, qIPhase2.index, 0, MsgType.IDTPKT_0x40);

                // The start time of this idle-phase GeneralRequest packet is the end point of the
                // measurement.
                QIMsg qipowertransferpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase2, MsgType.GeneralRequest, 1);

                // A missing Configuration packet gives Blank, as a capture problem. A
                // Configuration packet with no later power packet gives FAIL, since the BSUT did
                // not detach.
                if (configurationmsg != null)
                {
                    if (qipowertransferpkt != null)
                    {
                        // Both times are in seconds. For example, a power packet at 30.5 with the
                        // Configuration header at 12.0 gives 18.5, which is Compliance.
                        double actual = qipowertransferpkt.dStartTime - configurationmsg.dStartheaderTime;
                        // Both bounds are inclusive, so exactly 8 or 24.028 passes. A value of 7.9
                        // fails with the "less time" text, and 24.1 fails with the "more time"
                        // text.
                        if (actual < 8 || actual > 24.028)
                        {
                            qitest9.UpdateTestResult(TestResult.FAIL);
                            if (actual > 24.028)
                                qitest9.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(actual, Units.MilliSeconde)
                                    + ", Limit: [8Sec ~ 24.028Sec]", -1);
                            else if (actual < 8)
                                qitest9.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(actual, Units.MilliSeconde)
                                    + ", Limit: [8Sec ~ 24.028Sec]", -1);
                        }
                        else
                        {
                            qitest9.UpdateTestResult(TestResult.Compliance);
                            qitest9.UpdateTestDesc("Measured time BSUT to remove power signal is: " + ModuleHelper.FormatTime(actual, Units.MilliSeconde)
                                + ", Limit: [8Sec ~ 24.028Sec]", -1);
                        }
                    }
                    else
                    {
                        qitest9.UpdateTestResult(TestResult.FAIL);
                        qitest9.UpdateTestDesc("BSUT could not able to detach.", -1);
                    }
                }
                else
                {
                    qitest9.UpdateTestResult(TestResult.Blank);
                    qitest9.UpdateTestDesc("Tester unable to send Configuration message, Verify setup and re-run.", -1);
                }
                // qitest9 is added on every path once the gate phase was found, whether it holds
                // Compliance, FAIL or Blank.
                testobj.AddTest(qitest9);
            }
            else
            {
                qitest1.UpdateTestResult(TestResult.Blank);
                qitest1.UpdateTestDesc("Tester could not enter into power transfer phase , Verify and re-run the setup", -1);
                testobj.AddTest(qitest1);
            }
            return bRes;
        }

        /// <summary>
        /// Status set with one ControlError element that must decode as ExpectedMSg. Its received
        /// text tells the operator that power transfer was reached and to watch the power signal
        /// for 24000 mS.
        /// </summary>
        public StatusMessage AddStatusMsgs18()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ExpectedMSg)
            {
                strReceivedExpData = "Tester entered Power Transfer phase, Monitor power signal for 24000mS.",
                strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !"
            };
            statusMsgElements.Add(statusMsgElement);

            return new StatusMessage(statusMsgElements, 2);
        }
    }
}
