/*
 * Runs the PIMA-coil variant of the FOD-before-power check, for EPP base stations only, and then
 * grades what the tester captured. ExecuteTestcase prompts the operator, selects the coil, and
 * sets the reference Q factor and the static FOD flags on QIHelper. It then starts the run,
 * applies multi-range received-power offsets chosen from the potential power, requests guaranteed
 * power, and waits for the FOD status and SRQ/GP packets. The captured messages are stored as one
 * QIvalidationhelper, which ValidateTest later reads at index 0, so ExecuteTestcase has to run
 * first. ValidateSubtest4 then adds up to four subtests to the result object and records the
 * removal time in the shared measurement list.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Variant of TC1 run on the PIMA coil. It also sets multi-range received-power offsets from
    /// the potential power and checks that guaranteed power was negotiated up to potential power.
    /// </summary>
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a : iTestCase
    {
        #region Declarations
        /// <summary>
        /// Filled in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject. Every tester
        /// command, the message capture and the measurement list are reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Assigned through testCase by the caller. ExecuteTestcase and ValidateTest both
        /// dereference it, so it must be set before either is called.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one entry per selected run. ValidateTest only reads the first entry, so running
        /// again on the same instance does not change what is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion 

        #region constructor
        public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a()
        { m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(); _qivalidation = new List<QIvalidationhelper>(); }
        #endregion

        #region public data members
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

        /// <summary>
        /// Always returns false, and results are written to testCase.TestResultObject. For an EPP
        /// profile the tester service is started and stopped even when the case is not selected,
        /// but nothing is captured then.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                ObjComm.Start_Service(testCase.TestId);
                // The same PIMA coil type goes to both CoilSelection and StartTestCase, so the
                // selected coil and the started run agree.
                CoilType bsut = CoilType.PIMA;
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.objTester.ClearPrevTestCase();
                    // In this variant the coil is selected before the operator prompts, not after
                    // them as in TC1 and TC2.
                    ObjComm.objTester.CoilSelection(bsut);
                    FWAppObj.FWHost.ShowMessage("Place TPR#MP3 Coil with FO#4 (Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    FWAppObj.FWHost.ShowMessage("Move the FO outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // These settings come after both prompts and before StartTestCase, so the
                    // operator has already positioned the coil when the run is configured.
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    // Both flags are static fields of QIHelper, so their values stay in place
                    // after this test case ends.
                    QIHelper.IsFODTestEnabled = false;
                    QIHelper.isFODWithNoLoadRamp = true;  
                    // The second argument is 3 here, whereas TC1 passes 2 and TC2 passes 1.
                    ObjComm.StartTestCase(31, 3, bsut);
                    // The offset table depends on the potential power. Any value above 10 uses 705
                    // in all three ranges, and 10 or below uses 470. Every range gets a zero
                    // second value.
                    if (ModuleHelper.PotentialPowerValue  > 10)
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
                    else
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
                    // Must run after StartTestCase and the offset setup, so that the guaranteed
                    // power request follows the potential power in use.
                    ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower();
                    // The wait is bounded by the three-minute delay, and the second status element
                    // tracks the SRQ/GP packet.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Getupdatedmsgs supplies whatever the wait captured. The helper is tagged
                    // with no compliance subtest and no coil type.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NONE));
                }
                // Reached on every EPP run, selected or not, so each Start_Service above is paired
                // with this stop.
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // testObj is the same field that is exposed as testCase, so this writes into the
                // result that the caller reads.
                testObj.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return bStatus;
        }

        /// <summary>
        /// Always returns false. Exceptions are logged and swallowed, so any subtests that
        /// ValidateSubtest4 added before a throw stay in the result.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult currTestResult = testCase.TestResultObject;

                    // STOP is replaced by direct assignment, so no description is set and no
                    // subtest is added.
                    if (currTestResult.TestResult == TestResult.STOP)
                        currTestResult.TestResult = TestResult.NOT_TESTED;
                    else
                    ValidateSubtest4(currTestResult, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.SKIPPED)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_DONE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // The test id and the full exception text go to the debug log at ERROR level, and
                // the result object is not touched here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bStatus;
        }

        /// <summary>
        /// Same flow as TC1, with subtest 4 added. Subtest 4 is recorded whenever the negotiation
        /// phase exists, whatever the FOD status outcome.
        /// </summary>
        public bool ValidateSubtest4(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            // All four subtest objects are created up front. Only those reached on the path below
            // are added to qitest, always in ascending number order.
            bool bStatus = false;
            QITestResult currtestres1 = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult currtestres2 = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            QITestResult currtestres3 = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 3);
            QITestResult currtestres4 = new QITestResult("Verify Guaranteed Power is negotiated to potential power", 4);

            // The search is keyed on the FOD negotiation phase type and the FOD_NEeg message type.
            // A null result leads to the MANUAL branch at the end.
            var expectedQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FOD_NegotiationPhase, ExpectedmsginPhase: TeldeVio.MsgType.FOD_NEeg);
            if (expectedQIPhase != null)
            {
                currtestres1.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(currtestres1);
                var expectedmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedQIPhase, MsgType.FODStatus,1);
                if (expectedmsg != null)
                {
                    // The response is looked up among the negotiation phase's own messages, as the
                    // reply to the FOD status packet found above.
                    var FodStatResp = ObjComm.objhelper.GetQImessageResponse(expectedQIPhase.qIMsgs, expectedmsg, MsgDecodedEnum.FOD_STAT);
                    if (FodStatResp != null)
                    {
                        // Index and timing are mapped before the verdict, so subtest 2 carries
                        // them whether the reply is NAK or something else.
                        ModuleHelper.Map_TestResult_Index_Timing(currtestres2, FodStatResp.GlobalPktIndex, FodStatResp.dStartTime, FodStatResp.dStopTime);
                        if (FodStatResp.msgType == MsgType.NAK)
                        {
                            currtestres2.UpdateTestDesc("Received response is NAK");
                            currtestres2.UpdateTestResult(TestResult.PASS);
                            qitest.AddTest(currtestres2);
                        }
                        else
                        {
                            currtestres2.UpdateTestDesc("Received response is " + FodStatResp.msgType.ToString());
                            currtestres2.UpdateTestResult(TestResult.MANUAL);
                            qitest.AddTest(currtestres2);
                        }
                        double TurnOff_delta = 0;
                        // Passing expectedQIPhase.index ties the turn-off phase lookup to the
                        // negotiation phase found above.
                        var TurnOffphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TurnOffFODPingPhase, expectedQIPhase.index, ExpectedmsginPhase: MsgType.FOD_NEeg);
                        // A turn-off phase without the end-power-transfer message counts as no detach.
                        var removePowermsg = ObjComm.objhelper.GetExpectedPacketfromPhase(TurnOffphase, MsgType.EndPowerTransfer, 1);
                        if (removePowermsg != null)
                        {
                            // The delta runs from the stop of the FOD status response to the start
                            // of removal, and the limit is 10 s, the same as in TC1.
                            TurnOff_delta = removePowermsg.dStartTime - FodStatResp.dStopTime;
                            // The comparison is strict. A response ending at 8.00 s with removal
                            // starting at 18.00 s gives exactly 10.00 s, which fails.
                            if (TurnOff_delta < 10)
                                currtestres3.UpdateTestResult(TestResult.PASS);
                            else
                                currtestres3.UpdateTestResult(TestResult.FAIL);
                            currtestres3.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(TurnOff_delta, Units.SECONDS));
                            ModuleHelper.Map_TestResult_Index_Timing(currtestres3, removePowermsg.GlobalPktIndex, removePowermsg.dStartTime, FodStatResp.dStopTime);
                            // The measurement is added only on this branch, so a run with no
                            // end-power-transfer message leaves no T_removal entry.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_removal", removePowermsg.dStartTime.ToString(), TurnOff_delta.ToString(), Measurement_Unit.Seconds,"None"));
                            qitest.AddTest(currtestres3);
                        }
                        else
                        {
                            // Unlike the missing-message branches below, this outcome is FAIL
                            // rather than MANUAL.
                            currtestres3.UpdateTestResult(TestResult.FAIL);
                            currtestres3.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                            qitest.AddTest(currtestres3);
                        }

                    }
                    else
                    {
                        // MANUAL, and subtest 3 is not added, because there is no response time to
                        // measure removal from.
                        currtestres2.UpdateTestResult(TestResult.MANUAL);
                        currtestres2.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(currtestres2);
                    }

                }
                else
                {
                    // Subtest 3 is absent on this path, while subtest 4 is still added below.
                    currtestres2.UpdateTestResult(TestResult.MANUAL);
                    currtestres2.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(currtestres2);
                }
                // Runs inside the negotiation-phase branch, so subtest 4 is absent whenever
                // subtest 1 is MANUAL.
                ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(currtestres4, expectedQIPhase);
                // currtestres4 is passed with the negotiation phase to
                // ValidateGuarenteedPowerNegotiatedtoPotentialPower and added afterwards, so
                // whatever that call records on it is included.
                qitest.AddTest(currtestres4);
            }

            else
            {
                currtestres1.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                currtestres1.UpdateTestResult(TestResult.MANUAL);
                qitest.AddTest(currtestres1);
            }

            return bStatus;

        }
        /// <summary>
        /// Builds a new two-element list on each call, FOD status first and SRQ/GP second, both
        /// with the same decoded field and a false flag.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msglist = new List<StatusMessageElement>();

            StatusMessageElement fodSTatus = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.FOD_STAT, null);
            fodSTatus.strReceivedExpData = "Tester sent FOD status data packet.";
            fodSTatus.strNotreceivedExpData = "Tester yet to send FOD status data packet, please adjust the coil!";
            msglist.Add(fodSTatus);

            StatusMessageElement SRQ = new StatusMessageElement(MsgType.SpecificRequest, false, 2, MsgDecodedEnum.FOD_STAT, null);
            SRQ.strReceivedExpData = "Tester sent SRQ/GP data packet.";
            SRQ.strNotreceivedExpData = "Tester yet to send SRQ/GP data packet, please adjust the coil!";
            msglist.Add(SRQ);

            return new StatusMessage(msglist, 2);
        }
        #endregion

    }
}
