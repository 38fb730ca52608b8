/*
 * Runs the variant of the FOD-before-power check that also expects an SRQ/en packet, for EPP base
 * stations on the MP_TX coil. ExecuteTestcase shows two blocking operator prompts, selects the
 * coil, and sets the reference Q factor and the static FOD flags. It then starts the run, applies
 * the received-power offset, waits for the FOD status and SRQ/en packets, and stores the capture
 * as one QIvalidationhelper. ValidateTest reads that helper at index 0, so ExecuteTestcase must
 * run first, and ValidateSubtest5 adds up to four subtests. The removal time is measured from the
 * SRQ/en packet and is also recorded in the shared measurement list.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Variant that also requires an SRQ/en packet during negotiation. Power removal is timed from
    /// that packet against a 30 ms limit.
    /// </summary>
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2 : iTestCase
    {
        #region Declarations
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject. The tester, the message helper and
        /// the measurement list are all reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase or ValidateTest runs, since
        /// both dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one helper per selected run, and ValidateTest uses only the first one.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion 

        #region constructor
        /// <summary>
        /// Only the tester object and an empty helper list are set up here, so testCase stays null
        /// until the caller assigns it.
        /// </summary>
        public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2()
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
        /// Always returns false, and the verdict is written to the test result object. Selection is
        /// checked only after Start_Service, so an unselected EPP case still starts and stops the
        /// service.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                ObjComm.Start_Service(testCase.TestId);
                // MP_TX is chosen here and again below, and that same value reaches both
                // CoilSelection and StartTestCase.
                CoilType bsut = CoilType.MP_TX;
                if (testCase.TestResultObject.m_IsSelected)
                {
                    bsut = CoilType.MP_TX;
                    ObjComm.objTester.ClearPrevTestCase();
                    // Each ShowMessage waits for Ok, so the placement and the outward move both
                    // happen before CoilSelection runs.
                    FWAppObj.FWHost.ShowMessage("Place TPR#7 Coil with FO#4(Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    FWAppObj.FWHost.ShowMessage("Move the FO outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ObjComm.objTester.CoilSelection(bsut);
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    // These are static flags on QIHelper, so they keep these values for later code
                    // until something else sets them.
                    QIHelper.IsFODTestEnabled = false;
                    QIHelper.isFODWithNoLoadRamp = true;  
                    // Unlike TC1, this run waits up to ten minutes, which allows for the manual
                    // coil adjustment before the FOD status and SRQ/en packets arrive.
                    ObjComm.StartTestCase(31, 1, bsut);
                    // Applied only once the run has started, with the same arguments as in TC1.
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);
                    // The SRQ/en element from AddStatusMsgs is what the operator sees while
                    // adjusting the coil. The capture is stored below once the wait returns.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NONE));
                }
                // Paired with the Start_Service above on every EPP run.
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // The result is SKIPPED with a description. ValidateTest later leaves a SKIPPED
                // case untouched when nothing was captured.
                testObj.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return bStatus;
        }

        /// <summary>
        /// Always returns false. A capture goes to ValidateSubtest5 unless the result is STOP, and
        /// with no capture the result becomes NOT_DONE unless it is already SKIPPED. Exceptions are
        /// only logged, so subtests added before a throw remain.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult currTestResult = testCase.TestResultObject;

                    if (currTestResult.TestResult == TestResult.STOP)
                        currTestResult.TestResult = TestResult.NOT_TESTED;
                    else
                    ValidateSubtest5(currTestResult, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.SKIPPED)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_DONE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Logged at ERROR with the test id, and the result keeps whatever state it had.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bStatus;
        }

        /// <summary>
        /// Always returns false. Subtests are added in ascending order, each depending on the one
        /// before. With no negotiation phase only subtest 1 is added, and a missing FOD status
        /// packet or response stops at subtest 2. A missing SRQ/en stops at subtest 3, and only
        /// after that is the removal timing, subtest 4, added.
        /// </summary>
        public bool ValidateSubtest5(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;
            QITestResult currtestres1 = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult currtestres2 = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            // Subtest 3 here is the SRQ/en check, which moves the timing check to number 4.
            QITestResult currtestres3 = new QITestResult("TD_5_4_3_3 : Verify SRQ/en data packet", 3);
            QITestResult currtestres4 = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 4);

            // This call passes the extra arguments 0 and 10, which TC1 and TC1a do not pass.
            var expectedQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FOD_NegotiationPhase, 0, 10, TeldeVio.MsgType.FOD_NEeg);
            // A null phase leads to the MANUAL branch at the end, whose text says the phase was
            // not completed.
            if (expectedQIPhase != null)
            {
                currtestres1.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(currtestres1);
                var expectedmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedQIPhase, MsgType.FODStatus, 1);
                if (expectedmsg != null)
                {
                    // The response is matched to the FOD status packet among the negotiation
                    // phase's messages.
                    var FodStatResp = ObjComm.objhelper.GetQImessageResponse(expectedQIPhase.qIMsgs, expectedmsg, MsgDecodedEnum.FOD_STAT);
                    if (FodStatResp != null)
                    {
                        // Mapped before the verdict, so both NAK and non-NAK outcomes carry the
                        // response's index and timing.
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
                        // The SRQ packet is looked up by its en field across the whole negotiation
                        // phase, not as the reply to the FOD status packet.
                        var SRQ_Resp = ObjComm.objhelper.GetExpectedQIMessage(expectedQIPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.en_field,0);
                        // Any non-null SRQ/en packet passes subtest 3, and its content is not
                        // checked further here.
                        if (SRQ_Resp != null)
                        {
                            double TurnOff_delta = 0;
                            currtestres3.UpdateTestResult(TestResult.PASS);
                            // Reports the absolute start time of the SRQ/en packet, not a delta.
                            currtestres3.UpdateTestDesc("SRQ/en data packet is observed at " + ModuleHelper.FormatTime(SRQ_Resp.dStartTime, Units.SECONDS));
                            ModuleHelper.Map_TestResult_Index_Timing(currtestres3, SRQ_Resp.GlobalPktIndex, SRQ_Resp.dStartTime, SRQ_Resp.dStopTime);
                            qitest.AddTest(currtestres3);

                            // This turn-off lookup uses the negotiation phase index but is not
                            // given the extra 0 and 10 arguments used in the phase search above.
                            var TurnOffphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TurnOffFODPingPhase,expectedQIPhase.index, ExpectedmsginPhase: MsgType.FOD_NEeg );
                            // A turn-off phase without the end-power-transfer message counts as no detach.
                            var removePowermsg = ObjComm.objhelper.GetExpectedPacketfromPhase(TurnOffphase, MsgType.EndPowerTransfer, 1);
                            if (removePowermsg != null)
                            {
                                // The delta is measured from the start of the SRQ/en packet, not
                                // from the FOD status response, and must be under 0.03 s. For
                                // example, SRQ at 5.200 s and removal at 5.220 s gives 0.020 s,
                                // which passes.
                                TurnOff_delta = removePowermsg.dStartTime - SRQ_Resp.dStartTime;
                                // The limit here is 0.03 s, much tighter than the 10 s used in TC1
                                // and TC1a.
                                if (TurnOff_delta < 0.03)
                                    currtestres4.UpdateTestResult(TestResult.PASS);
                                else
                                    currtestres4.UpdateTestResult(TestResult.FAIL);
                                // The description is set for both PASS and FAIL. A delta of
                                // exactly 0.03 s fails, because the comparison is strict.
                                currtestres4.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(TurnOff_delta, Units.SECONDS));
                                // Attaches the removal start and the SRQ/en start, the two ends of
                                // the measured interval.
                                ModuleHelper.Map_TestResult_Index_Timing(currtestres4, removePowermsg.GlobalPktIndex, removePowermsg.dStartTime, SRQ_Resp.dStartTime);
                                // The T_removal entry is added only on this branch, so a run
                                // without removal leaves no measurement.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_removal", removePowermsg.dStartTime.ToString(), TurnOff_delta.ToString(), Measurement_Unit.Seconds, "None"));
                                qitest.AddTest(currtestres4);
                            }
                            else
                            {
                                // Subtest 4 is only reached when SRQ/en was seen. Without SRQ/en,
                                // subtest 3 is MANUAL and no timing result is recorded.
                                currtestres4.UpdateTestResult(TestResult.FAIL);
                                currtestres4.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                                qitest.AddTest(currtestres4);
                            }
                        }
                        else
                        {
                            // No index or timing is mapped, since no SRQ/en packet was found to
                            // take them from.
                            currtestres3.UpdateTestDesc("Tester failed to send SRQ/en data packet , Verify the setup and rerun");
                            currtestres3.UpdateTestResult(TestResult.MANUAL);
                            qitest.AddTest(currtestres3);
                        }
                    }
                    else
                    {
                        // MANUAL with no index or timing, and subtests 3 and 4 are skipped.
                        currtestres2.UpdateTestResult(TestResult.MANUAL);
                        currtestres2.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(currtestres2);
                    }

                }
                else
                {
                    // Reached when the negotiation phase holds no FOD status packet, and no later
                    // subtest is added.
                    currtestres2.UpdateTestResult(TestResult.MANUAL);
                    currtestres2.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(currtestres2);
                }
            }

            else
            {
                // Only subtest 1 is added, as MANUAL.
                currtestres1.UpdateTestDesc("BSUT failed to complete Negotiaton phase, Verify the setup and rerun.");
                currtestres1.UpdateTestResult(TestResult.MANUAL);
                qitest.AddTest(currtestres1);
            }

            return bStatus;

        }
        /// <summary>
        /// Same layout as in TC1, except that the second element describes an SRQ/en packet rather
        /// than SRQ/GP.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // A new list is built on each call, so each wait gets its own elements, and both
            // elements use the FOD_STAT decoded field.
            List<StatusMessageElement> msglist = new List<StatusMessageElement>();

            StatusMessageElement fodSTatus = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.FOD_STAT, null);
            fodSTatus.strReceivedExpData = "Tester sent FOD status data packet.";
            fodSTatus.strNotreceivedExpData = "Tester yet to send FOD status data packet, please adjust the coil!";
            msglist.Add(fodSTatus);

            StatusMessageElement SRQ = new StatusMessageElement(MsgType.SpecificRequest, false, 2, MsgDecodedEnum.FOD_STAT, null);
            SRQ.strReceivedExpData = "Tester sent SRQ/en data packet.";
            SRQ.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            msglist.Add(SRQ);

            // The StatusMessage is built from the two-element list and the value 2.
            return new StatusMessage(msglist, 2);
        }
        #endregion
    }
}
