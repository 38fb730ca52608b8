/*
 * Runs one FOD test for EPP base stations and grades what was captured. ExecuteTestcase asks the
 * operator to place the coil and foreign object, configures the tester, starts the run and waits
 * for the packets that AddStatusMsgs describes. It then stores the captured messages in the helper
 * list. ValidateTest reads that list afterwards, so it must run after ExecuteTestcase. It hands
 * the first entry to ValidateSubtest3, which records up to three sub-results: negotiation reached,
 * the response to the FOD status packet, and how soon power was removed after that response.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1 : iTestCase
    {
        #region Declarations
        /// <summary>
        /// Tester communication object obtained from QI_TesterCommCfg.GetTesterCommCfgObject in the
        /// constructor; every tester call and the measurement list go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with at most one entry per run; ValidateTest treats an empty
        /// list as a failed capture and only ever reads index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion 

        #region constructor
        public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1()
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
        /// Non-EPP profiles are marked SKIPPED without touching the tester; the pass or fail
        /// outcome is recorded later by ValidateTest on TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                ObjComm.Start_Service(testCase.TestId);
                CoilType bsut = CoilType.MP_TX;
                // When the case is not selected, the service is started and stopped with nothing
                // captured, so ValidateTest later reports NOT_DONE.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    bsut = CoilType.MP_TX;
                    ObjComm.objTester.ClearPrevTestCase();
                    // Both prompts are modal and block until OK, so the physical setup is done
                    // before the coil is selected and the run starts.
                    FWAppObj.FWHost.ShowMessage("Place TPR#7 Coil with FO#4(Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    FWAppObj.FWHost.ShowMessage("Note : Move the FO outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ObjComm.objTester.CoilSelection(bsut);
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    // These QIHelper flags are static and shared, and they are set before
                    // StartTestCase so they are in place when the run begins.
                    QIHelper.IsFODTestEnabled = false;
                    QIHelper.isFODWithNoLoadRamp = true;
                    ObjComm.StartTestCase(31, 2, bsut);
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);
                    // Blocks until the packets listed by AddStatusMsgs are seen or the
                    // three-minute timing parameter runs out; whatever was captured is then
                    // collected on the next line either way.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Wraps everything captured with no compliance subtest and no coil type,
                    // because this case grades the whole message stream as one set.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NONE));
                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return bStatus;
        }

        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult currTestResult = testCase.TestResultObject;

                    // A run stopped by the user is downgraded to NOT_TESTED and none of the
                    // subtests are evaluated.
                    if (currTestResult.TestResult == TestResult.STOP)
                        currTestResult.TestResult = TestResult.NOT_TESTED;
                    else
                    ValidateSubtest3(currTestResult, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.SKIPPED)
                {
                    // Only reached with an empty capture; an earlier SKIPPED result for a non-EPP
                    // profile is left as it is.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_DONE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure part-way through leaves
                // whatever sub-results were already added.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bStatus;
        }

        /// <summary>
        /// Each check depends on the one before it: without a negotiation phase there is no search
        /// for the FOD status packet, and without a response to that packet there is no timing
        /// check. Every branch adds exactly one sub-result for the point where the chain stopped.
        /// </summary>
        public bool ValidateSubtest3(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;
            QITestResult currtestres1 = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult currtestres2 = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            QITestResult currtestres3 = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 3);


            // Looks for a FOD negotiation phase that contains a FOD_NEeg message; if none is
            // found, sub-result 1 is marked MANUAL.
            var expectedQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FOD_NegotiationPhase, ExpectedmsginPhase: TeldeVio.MsgType.FOD_NEeg);
            if (expectedQIPhase != null)
            {
                currtestres1.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(currtestres1);
                var expectedmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedQIPhase, MsgType.FODStatus, 1);
                if (expectedmsg != null)
                {
                    // Finds the base station's reply to the tester's FOD status packet within the
                    // same phase's messages.
                    var FodStatResp = ObjComm.objhelper.GetQImessageResponse(expectedQIPhase.qIMsgs, expectedmsg, MsgDecodedEnum.FOD_STAT);
                    if (FodStatResp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(currtestres2, FodStatResp.GlobalPktIndex, FodStatResp.dStartTime, FodStatResp.dStopTime);
                        // A NAK to the FOD status packet is the expected response and passes; any
                        // other reply is left MANUAL for the operator to judge, and the timing
                        // check still runs.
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
                        // The turn-off phase is searched starting from the negotiation phase's
                        // index, so a phase found earlier in the capture is not matched.
                        var TurnOffphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,Phase_Type.TurnOffFODPingPhase,expectedQIPhase.index, ExpectedmsginPhase: MsgType.FOD_NEeg);
                        // A turn-off phase without the end-power-transfer message counts as no detach.
                        var removePowermsg = ObjComm.objhelper.GetExpectedPacketfromPhase(TurnOffphase, MsgType.EndPowerTransfer, 1);
                        if (removePowermsg != null)
                        {
                            // The gap runs from the end of the FOD status response to the start of
                            // End Power Transfer. For example, a response ending at 12.4 and EPT
                            // starting at 15.9 gives 3.5, which passes; EPT at 22.4 gives exactly
                            // 10.0, which fails because the test is strictly below 10.
                            TurnOff_delta = removePowermsg.dStartTime - FodStatResp.dStopTime;
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_removal", removePowermsg.dStartTime.ToString(), TurnOff_delta.ToString(), Measurement_Unit.Seconds,"None"));
                            // The FOD response's stop time is passed as the stop argument here, so
                            // the mapped span covers the measured gap.
                            ModuleHelper.Map_TestResult_Index_Timing(currtestres3, removePowermsg.GlobalPktIndex, removePowermsg.dStartTime, FodStatResp.dStopTime);
                            if (TurnOff_delta < 10)
                                currtestres3.UpdateTestResult(TestResult.PASS);
                            else
                                currtestres3.UpdateTestResult(TestResult.FAIL);
                            currtestres3.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(TurnOff_delta, Units.SECONDS));
                            qitest.AddTest(currtestres3);
                        }
                        else
                        {
                            currtestres3.UpdateTestResult(TestResult.FAIL);
                            currtestres3.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                            qitest.AddTest(currtestres3);
                        }

                    }
                    else
                    {
                        currtestres2.UpdateTestResult(TestResult.MANUAL);
                        currtestres2.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(currtestres2);
                    }

                }
                else
                {
                    currtestres2.UpdateTestResult(TestResult.MANUAL);
                    currtestres2.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(currtestres2);
                }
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
        /// Describes the two packets the wait in ExecuteTestcase looks for, the FOD status packet
        /// and then a specific request, with 2 as the element count. The strings are the texts for
        /// "received" and "not yet received", and the latter ask the operator to adjust the coil.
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
