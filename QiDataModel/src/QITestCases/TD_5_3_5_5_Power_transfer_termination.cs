/*
 * Runs and then grades a power transfer termination test on a base station under test.
 * ExecuteTestcase starts the tester service and starts test 25 with a non-specific coil. It
 * prompts the user to place and then remove a coil, then waits for the expected messages or, in
 * manual mode, shows a measurement prompt. It stores the capture in qIvalidationhelpers, tagged
 * Test_22, and stops the service. ValidateTest later hands each Test_22 capture to
 * ValidateSubtest1, which finds the ping, identification and configuration, power transfer and
 * post transfer phases in order and adds one result row per check, so ExecuteTestcase must run
 * first.
 */
using System;
using AppFrameWork;
using TeldeVio;
using System.Collections.Generic;
using System.Windows.Forms;
namespace QiDataModel.QITestCases
{
    /// <summary>
    /// testCase has no default and must be assigned before ExecuteTestcase or ValidateTest, since
    /// both dereference it straight away.
    /// </summary>
    public class TD_5_3_5_5_Power_transfer_termination : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_3_5_5_Power_transfer_termination()
        {
            // The tester communication object comes from the static GetTesterCommCfgObject call
            // rather than being constructed here.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // The list starts empty, and ValidateTest reports an empty list as an incomplete
            // capture with a WARNING on the whole test.
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Only the first TestList entry decides whether the test runs. With an empty list or
            // an unselected first entry nothing is captured, and validation then warns.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    // This caption is shown only in manual mode, where the operator measures
                    // tendpower by hand instead of relying on the automatic wait.
                    string strCaption = "Monitor Picoscope application and measure  𝑡endpower from the last edge in the End Power Transfer Packet to detach.," + System.Environment.NewLine + "Update Measured values.";
                    // Every Start_Service here is paired with the Stop_Service at the end of this
                    // block, using the same TestId.
                    ObjComm.Start_Service(testObj.TestId, null, false, 95);
                    ObjComm.StartTestCase(25, 1, CoilType.NONSPECIFIC, false, true);
                    // The user is asked to place a coil, a short WaitFor follows, and then the
                    // user is asked to remove it, in that order.
                    ObjComm.Pol_UserInteractions(TestAction.PLACE_NEW_COIL, CoilType.NONSPECIFIC, true);
                    ObjComm.WaitFor(500, null, false);
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.NONSPECIFIC, true);
                    // In manual mode a message box replaces the wait. Otherwise waitforvalidMsgs
                    // waits up to the three-minute delay for the End Power Transfer message
                    // described by AddStatusMsgs.
                    if (ModuleHelper.IsManualMode)
                        FWAppObj.FWHost.ShowMessage(strCaption, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK);
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // A skipped run still stores its capture below. ValidateTest turns the SKIPPED
                    // row into a WARNING without running the sub-checks.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is tagged Test_22 so that ValidateTest can match it to the
                    // TestList row carrying the same subtest enum.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_22));
                    ObjComm.Stop_Service(testObj.TestId, null, false);
                }
            }
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;

            // No stored capture means ExecuteTestcase never reached the capture step, so the whole
            // test is marked WARNING.
            if (qIvalidationhelpers.Count > 0)
            {
                for (int idx = 0; idx < qIvalidationhelpers.Count; idx++)
                {
                    if (qIvalidationhelpers[idx].CompSubtestEnum == ComplianceSubtestEnum.Test_22)
                    {
                        // This requires a TestList row tagged Test_22; the row's TestResult is
                        // read immediately.
                        QITestResult testobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_22);
                        if (testobj.TestResult == TestResult.SKIPPED)
                            testobj.TestResult = TestResult.WARNING;
                        else
                            ValidateSubtest1(testobj, qIvalidationhelpers[idx]);
                    }
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return result;
        }
        /// <summary>
        /// Each phase lookup starts from the index of the phase found before it, so later phases
        /// are only searched after earlier ones. Rows are added in the order 1, 3, 2, 6, then 4 and
        /// 5 when identification and configuration pass, then 7 and 8.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            QITestResult tr_1 = new QITestResult("TD 5_3_5_5_#22(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult tr_2 = new QITestResult("TD 5_3_5_5_#22(1.b) : 11 bit Preamble checking", 2);
            QITestResult tr_3 = new QITestResult("TD 5_3_5_5_#22(1.c) : Signal strenth packet as first packet", 3);
            QITestResult tr_4 = new QITestResult("TD 5_3_5_5_#22(1.d) : Verify Identification packet", 4);
            QITestResult tr_5 = new QITestResult("TD 5_3_5_5_#22(1.e) : Verify Configuration packet", 5);
            QITestResult tr_6 = new QITestResult("TD 5_3_5_5_#22(1.f) : Verifying timing parameters Tstart between packets", 6);
            QITestResult tr_7 = new QITestResult("TD 5_3_5_5_#22(2) : Verify End power transfer packet", 7);
            QITestResult tr_8 = new QITestResult("TD 5_3_5_5_#22(3) : Measure Tendpower ", 8);
            QIMsg msgSST = null;
            QIMsg msgIdt = null;
            QIMsg msgConfig = null;
            QIMsg msgEndPt = null;
            QIMsg msgPtx = null;

            // The first power transfer phase, searched from index 0, gates every check. Without it
            // only tr_7 is recorded, as a WARNING.
            QIPhaseControl objHelper = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1);
            if (objHelper != null)
            {
                // Stepping back from the power transfer phase's index selects the digital ping
                // that led into power transfer, not an earlier one.
                objHelper = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.DIGITAL_PING, objHelper.index);
                msgSST = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objHelper, MsgType.SignalStrength, 1);
                // The ping is checked with 40 and 0.25, matching the 40mS delay named in the tr_1
                // row.
                m_ObjComm.objhelper.ValidatepingPhase(tr_1, objHelper, 40, 0.25);
                testobj.AddTest(tr_1);
                // The signal strength row depends only on whether a SignalStrength packet was
                // found in that ping phase.
                if (msgSST != null)
                    tr_3.UpdateTestResult(TestResult.PASS);
                else
                {
                    tr_3.UpdateTestResult(TestResult.WARNING);
                    tr_3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                testobj.AddTest(tr_3);
                // The identification and configuration phase is searched from the digital ping's
                // index, so it follows that ping.
                objHelper = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IDENTIFICATION_AND_CONFIGURATION, objHelper.index);
                m_ObjComm.objhelper.ValidatePreamble(tr_2, objHelper, 11);
                testobj.AddTest(tr_2);
                List<MsgType> mgs = new List<MsgType>();
                mgs.AddRange(new MsgType[] { MsgType.Identification, MsgType.Configuration });
                // tr_4 and tr_5 are added only when the phase holds the Identification and
                // Configuration packets and passes its timing checks; tr_6 is added either way.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(tr_6, objHelper, mgs, 15, false, 0.25))
                {
                    msgIdt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objHelper, MsgType.Identification, 1);
                    msgConfig = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objHelper, MsgType.Configuration, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(tr_4, msgIdt, 0);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(tr_5, msgConfig, 0);
                    testobj.AddTest(tr_4);
                    testobj.AddTest(tr_5);
                }
                testobj.AddTest(tr_6);
                // The power transfer phase is found again, this time after the identification and
                // configuration phase, and its End Power Transfer packet is verified.
                objHelper = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, objHelper.index);
                msgEndPt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objHelper, MsgType.EndPowerTransfer, 1);
                m_ObjComm.objhelper.VerifyEndPowerTransferPacket(tr_7, msgEndPt, 0);
                testobj.AddTest(tr_7);

                // The transmitter status packet is taken from the post transfer phase that follows
                // that power transfer phase.
                objHelper = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.POST_TRANSFER, objHelper.index);
                msgPtx = m_ObjComm.objhelper.GetExpectedPacketfromPhase(objHelper, MsgType.Power_Transmitter_Status_Packet, 1);
                // Tendpower is the time between the stop of the End Power Transfer packet and the
                // stop of the following transmitter status packet, in seconds. For example, 0.030
                // - 0.010 = 0.020 is a pass. A missing packet is reported as a warning.
                double dtendpower = (msgPtx != null && msgEndPt != null) ? msgPtx.dStopTime - msgEndPt.dStopTime : double.NaN;
                // NaN is tested first because every comparison with NaN is false, so a missing
                // packet would otherwise fall through to the FAIL branch.
                if (double.IsNaN(dtendpower))
                {
                    tr_8.UpdateTestResult(TestResult.WARNING);
                    tr_8.UpdateTestDesc("Tester could not send End Power Transfer or Power Transmitter Status message, verify setup and re-run.");
                }
                else if (dtendpower <= 0.028)
                {
                    tr_8.UpdateTestResult(TestResult.PASS);
                    // The limit is compared in seconds, so 0.028 is the 28mS shown to the user,
                    // and a value of exactly 0.028 passes.
                    tr_8.UpdateTestDesc("Measured Tendpower value is: "+ ModuleHelper.FormatTime(dtendpower, Units.MS) + ", Limit : <=28mS");
                }
                else
                {
                    tr_8.UpdateTestResult(TestResult.FAIL);
                    tr_8.UpdateTestDesc("Tendpower is greater than 28ms, measured value is " + ModuleHelper.FormatTime(dtendpower, Units.MS));
                }
                testobj.AddTest(tr_8);

            }
            else
            {
                // When no power transfer phase exists, only the End Power Transfer row is
                // recorded, and the earlier checks are not reported.
                tr_7.UpdateTestResult(TestResult.WARNING);
                tr_7.UpdateTestDesc("tester could not enter into Power Transfer Phase, Verify the setup and re-run again.");
                testobj.AddTest(tr_7);
            }
            return result;

        }
        /// <summary>
        /// Supplies the single status element that waitforvalidMsgs watches in automatic mode. It
        /// is an EndPowerTransfer message, with texts for received and not yet received, and the
        /// second text asks the user to adjust the coil.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Msgs = new List<StatusMessageElement>();
            StatusMessageElement Expctmsg_1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            Expctmsg_1.strReceivedExpData = "Tester sent End_Power_Transfer Message";
            Expctmsg_1.strNotreceivedExpData = "Tester yet to send End_Power_Transfer message, please adjust the coil !";
            Msgs.Add(Expctmsg_1);
            return new StatusMessage(Msgs);
        }
    }
}
