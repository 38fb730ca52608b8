/*
 * Three test cases follow one pattern: drive a wireless-power tester against a BSUT, then judge
 * the captured traffic. ExecuteTestcase starts the tester service and a numbered test case on the
 * reference coil. It prompts the operator through coil placement, waits for the messages listed by
 * AddStatusMsgs, and stores the capture as one QIvalidationhelper before stopping the service.
 * ValidateTest reads that stored capture, so ExecuteTestcase must run first, and passes the case
 * result to ValidateSubtest1. That method finds phases and packets through the helper on the comm
 * object and adds numbered subresults; 5.4.6 and 5.4.7 time the gap after the End Power Transfer
 * packet, while 5.4.8 pairs a regulation check with an operator verdict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test 5.4.6 checks three things: regulation, the tester's End Power Transfer packet, and the
    /// time from that packet to the BSUT's FOD status packet in the following selection phase.
    /// </summary>
    public class TD_5_4_6_Test_28 : iTestCase
    {

        /// <summary>
        /// Set by the constructor from GetTesterCommCfgObject. Tester calls, the packet helper
        /// (objhelper) and the measurement list are all reached through this object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Nothing here assigns it, so the caller must set it before ExecuteTestcase. Its
        /// TestResultObject carries the selection flag and receives every result and subresult.
        /// </summary>
        private TestCaseDetails testObj = null;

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
        /// ExecuteTestcase adds one capture per run, but validation reads only index 0. A second
        /// run appends an entry that the shown code never examines.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// The list starts empty rather than null, so ValidateTest can test Count directly.
        /// </summary>
        public TD_5_4_6_Test_28()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// Does nothing unless the case is selected. Order matters: service start, StartTestCase,
        /// the two coil prompts, then waitforvalidMsgs with the three-minute timing parameter. The
        /// capture is taken after the wait and before Stop_Service ends the session.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;

            if (testCase.TestResultObject.m_IsSelected == true)
            {

                //Testcase : 5.4.6
                //Coil Type : 1 - Reference

                ObjComm.Start_Service(testCase.TestId);
                // Only the first argument differs across the three classes: 36 here, then 37 and
                // 38. The remaining five arguments are identical.
                ObjComm.StartTestCase(36, 1, CoilType.REFERENCE_COIL, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.MoveCoilTogether, CoilType.REFERENCE_COIL, true, true);
                ObjComm.Pol_UserInteractions(TestAction.DetectStartConditions, CoilType.REFERENCE_COIL, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());

                // The skip flag is static state on ModuleHelper, read after the wait. The capture
                // is stored even for a skipped run, and ValidateTest later turns SKIPPED into
                // NOT_TESTED instead of validating it.
                if (ModuleHelper.IsSkip_testCase == true)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }

                // Wraps every message gathered so far, with no compliance subtest, tagged with the
                // reference coil. This single entry is what ValidateSubtest1 searches.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.REFERENCE_COIL));

                ObjComm.Stop_Service(testCase.TestId);

            }


            return bStatus;
        }

        /// <summary>
        /// There are three outcomes. No capture gives ERROR with a re-run hint, and an unselected
        /// case lands here too because it stores nothing. A SKIPPED result becomes NOT_TESTED
        /// without validation. Otherwise the subtests run. Any exception is written to the debug
        /// logger and not rethrown.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qIT = testCase.TestResultObject;
                    if (qIT.TestResult == TestResult.SKIPPED)
                    {
                        qIT.TestResult = TestResult.NOT_TESTED;
                    }
                    else
                        bStatus = ValidateSubtest1(qIT);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeDetail, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Builds three subresults numbered 1 to 3. If no power transfer phase is found, only s61
        /// is added, marked ERROR. Otherwise s61, s62 and s63 are added in that order. An exception
        /// part way through leaves any already added subresults in place.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool bStatus = false;
            try
            {
                QITestResult s61 = new QITestResult("5.4.6: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);
                QITestResult s62 = new QITestResult("5.4.6: Transmitting End Power Transfer Packet with End Power Transfer Code ", 2);
                QITestResult s63 = new QITestResult("5.4.6: Verify Tcomplete after sending End Power Transfer Packet", 3);

                QIMsg qiPing = null;
                QIMsg qiEpt = null;

                QIPhaseControl qIP;
                // Searches the capture for a power transfer phase starting from index 0, with 5
                // and static PRU messages as the further arguments. A null result means the tester
                // never reached power transfer.
                qIP = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5, MsgType.MSR_MSG_PRU_STATIC);
                if (qIP != null)
                {
                    // Despite its name, qiPing holds the first EPT packet in the power transfer
                    // phase and may be null. Its stop time opens the Tcomplete interval.
                    qiPing = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_EPT, 1);
                    // qIP is reused here. The power transfer phase's index takes the place of the
                    // earlier 0, so the selection phase is found relative to it, and the result
                    // may be null.
                    qIP = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.SELECTION_PHASE, qIP.index, 0, MsgType.MSR_MSG_PRU_STATIC);


                    // The helper judges s62 from the EPT packet. The last argument is 1 here and 2
                    // in 5.4.7, whose title names code 0x02.
                    m_ObjComm.objhelper.VerifyEndPowerTransferPacket(s62, qiPing, 1);
                    // The regulation check runs over the whole capture, not just the found phase,
                    // with 4.2 as the Vr named in s61's title. A false result is recorded as ERROR
                    // rather than FAIL.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(s61, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                    {
                        s61.UpdateTestResult(TestResult.PASS);
                    }
                    else
                        s61.UpdateTestResult(TestResult.ERROR);
                    testobj.AddTest(s61);
                    testobj.AddTest(s62);

                    // Timing needs all three of these: a selection phase, the EPT packet, and a
                    // FOD status packet inside that selection phase. If any is missing, s63
                    // becomes ERROR instead.
                    if (qIP != null && qiPing != null && m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_FOD_STATUS, 1) != null)
                    {
                        qiEpt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_FOD_STATUS, 1);
                        // The interval runs from the EPT packet's stop time to the FOD status
                        // packet's start time. For example, a stop at 10.2 and a start at 12.5
                        // give 2.3, a PASS. A start at 13.4 gives 3.2, a FAIL. Exactly 3 passes
                        // because the test is less-than-or-equal.
                        double duration = qiEpt.dStartTime - qiPing.dStopTime;
                        if (duration <= 3)
                            s63.UpdateTestResult(TestResult.PASS);
                        else
                            s63.UpdateTestResult(TestResult.FAIL);
                        // The description is built only in this branch. The ERROR branch sets its
                        // own text.
                        s63.UpdateTestDesc("BSUT measured Tcomplete : " + ModuleHelper.FormatTime(duration, Units.SECS) + " , Limit [tcomplete<3S]");
                        // Links s63 to the EPT packet's global index and the two timestamps that
                        // bound the measured interval.
                        ModuleHelper.Map_TestResult_Index_Timing(s63, qiPing.GlobalPktIndex, qiEpt.dStartTime, qiPing.dStopTime);

                        //Measurement Entry
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tcomplete", qiEpt.dStartTime.ToString(), duration.ToString(), Measurement_Unit.TIMING_MS, "None"));

                    }
                    else
                    {
                        s63.UpdateTestResult(TestResult.ERROR);
                        s63.UpdateTestDesc("BSUT could not terminate Power after END power transfer Packet");
                    }
                    // s63 is added in both branches, so a found power transfer phase always yields
                    // three subresults.
                    testobj.AddTest(s63);


                }
                else
                {
                    s61.UpdateTestResult(TestResult.ERROR);
                    s61.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(s61);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeDetail, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Lists the two messages the wait looks for, numbered 1 and 2: a BPP message for
        /// established communication, and an EPT message for the sent End Power Transfer packet.
        /// Each carries texts for received and not yet received. The 2 passed to StatusMessage
        /// equals the element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> LStatusMsgElement = new List<StatusMessageElement>();
            StatusMessageElement SMPCE = new StatusMessageElement(MsgType.MSR_MSG_BPP, false, 1
                                        , MsgDecodedEnum.android_reset_SSMS);
            SMPCE.strReceivedExpData = "Tester established Communication with BSUT.";
            SMPCE.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            LStatusMsgElement.Add(SMPCE);

            StatusMessageElement SMPRU = new StatusMessageElement(MsgType.MSR_MSG_EPT, false, 2
                                    , MsgDecodedEnum.android_reset_SSMS);
            SMPRU.strReceivedExpData = "Tester sent End Power Transfer Packet.";
            SMPRU.strNotreceivedExpData = "Tester not yet sent End Power Transfer Packet, please adjust the coil!";
            LStatusMsgElement.Add(SMPRU);
            return new StatusMessage(LStatusMsgElement, 2);
        }
    }


    public class TD_5_4_7_Test_29 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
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
        /// As in 5.4.6, only index 0 of this list is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_5_4_7_Test_29()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// Same sequence as 5.4.6 with test number 37 and the same three-minute wait parameter. The
        /// skip handling and the capture step are unchanged.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;

            if (testCase.TestResultObject.m_IsSelected == true)
            {

                ObjComm.Start_Service(testCase.TestId);
                ObjComm.StartTestCase(37, 1, CoilType.REFERENCE_COIL, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.MoveCoilTogether, CoilType.REFERENCE_COIL, true, true);
                ObjComm.Pol_UserInteractions(TestAction.DetectStartConditions, CoilType.REFERENCE_COIL, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());
                if (ModuleHelper.IsSkip_testCase == true)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.REFERENCE_COIL));
                ObjComm.Stop_Service(testCase.TestId);

            }


            return bStatus;
        }

        /// <summary>
        /// Branching matches 5.4.6. Missing capture gives ERROR, and SKIPPED becomes NOT_TESTED.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qIT = testCase.TestResultObject;

                    if (qIT.TestResult == TestResult.SKIPPED)
                    {
                        qIT.TestResult = TestResult.NOT_TESTED;
                    }
                    else
                        bStatus = ValidateSubtest1(qIT);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeDetail, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Adds s71 alone as ERROR when no power transfer phase exists. Otherwise it adds s71, s72
        /// and s73. Here the catch logs under the fixed label 5.4.7 rather than the test id.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool bStatus = false;
            try
            {
                QITestResult s71 = new QITestResult("5.4.7.4: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);
                QITestResult s72 = new QITestResult("5.4.7.4: Transmitting End Power Transfer Packet with End Power Transfer Code 0x02", 2);
                QITestResult s73 = new QITestResult("5.4.7.4: Verify Tfault after sending End Power Transfer Packet", 3);

                QIMsg qiEptSent = null;
                QIMsg qiRemoved = null;

                QIPhaseControl qIP;
                qIP = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5, MsgType.MSR_MSG_PRU_STATIC);
                if (qIP != null)
                {
                    // qiEptSent is stored for timing. The next line looks up the same packet again
                    // with identical arguments to feed the EPT check.
                    qiEptSent = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_EPT, 1);
                    m_ObjComm.objhelper.VerifyEndPowerTransferPacket(s72, ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_EPT, 1), 2);
                    // Here the selection phase lookup comes after s72 is judged. The order has no
                    // effect on s72, because qIP is only read again at the timing condition.
                    qIP = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.SELECTION_PHASE, qIP.index, 0, MsgType.MSR_MSG_PRU_STATIC);

                    // Same 4.2 regulation check over the whole capture. A false result gives
                    // ERROR.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(s71, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                    {
                        s71.UpdateTestResult(TestResult.PASS);
                    }
                    else
                        s71.UpdateTestResult(TestResult.ERROR);
                    testobj.AddTest(s71);
                    testobj.AddTest(s72);

                    // Requires a selection phase, the stored EPT packet, and a FOD status packet
                    // in that phase. If any is missing, s73 is ERROR.
                    if (qIP != null && qiEptSent != null && m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_FOD_STATUS, 1) != null)
                    {
                        qiRemoved = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIP, MsgType.MSR_MSG_FOD_STATUS, 1);
                        // Tfault is the FOD status start minus the EPT stop. For example, 20.0 and
                        // 21.5 give 1.5, a PASS. Anything above 3 fails.
                        double duration = qiRemoved.dStartTime - qiEptSent.dStopTime;
                        if (duration <= 3)
                            s73.UpdateTestResult(TestResult.PASS);
                        else
                            s73.UpdateTestResult(TestResult.FAIL);
                        // Both endpoints are printed in seconds next to the duration, so the
                        // report shows how Tfault was formed.
                        s73.UpdateTestDesc(" BSUT measured Tfault  : " + ModuleHelper.FormatTime(duration, Units.SECS)
                                           + " TObjectremoved(start) :  " + ModuleHelper.FormatTime(qiRemoved.dStartTime, Units.SECS)
                                           + " Tendpowertransfer(stop) : " + ModuleHelper.FormatTime(qiEptSent.dStopTime, Units.SECS));
                        // Same linking as 5.4.6: the EPT packet's global index plus the two
                        // bounding times.
                        ModuleHelper.Map_TestResult_Index_Timing(s73, qiEptSent.GlobalPktIndex, qiRemoved.dStartTime, qiEptSent.dStopTime);

                        //Measurement Entry
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tfault", qiRemoved.dStartTime.ToString(), duration.ToString(), Measurement_Unit.TIMING_MS, "None"));
                    }
                    else
                    {
                        s73.UpdateTestResult(TestResult.ERROR);
                        s73.UpdateTestDesc("BSUT could not terminate Power after END power transfer Packet");
                    }
                    // Added whether timing succeeded or not.
                    testobj.AddTest(s73);
                }
                else
                {
                    s71.UpdateTestResult(TestResult.ERROR);
                    s71.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(s71);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeDetail, "5.4.7: ValidateTest()" + ex); }
            return bStatus;
        }


        /// <summary>
        /// Same two expected messages and count as in 5.4.6.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> LStatusMsgElement = new List<StatusMessageElement>();
            StatusMessageElement SMPCE = new StatusMessageElement(MsgType.MSR_MSG_BPP, false, 1
                                        , MsgDecodedEnum.android_reset_SSMS);
            SMPCE.strReceivedExpData = "Tester established Communication with BSUT.";
            SMPCE.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            LStatusMsgElement.Add(SMPCE);

            StatusMessageElement SMPRU = new StatusMessageElement(MsgType.MSR_MSG_EPT, false, 2
                                    , MsgDecodedEnum.android_reset_SSMS);
            SMPRU.strReceivedExpData = "Tester sent End Power Transfer Packet.";
            SMPRU.strNotreceivedExpData = "Tester not yet sent End Power Transfer Packet, please adjust the coil!";
            LStatusMsgElement.Add(SMPRU);
            return new StatusMessage(LStatusMsgElement, 2);
        }
    }


    /// <summary>
    /// Test 5.4.8 combines the regulation check with an operator verdict on the BSUT's charging
    /// indication. No timing is measured and no measurement entry is written.
    /// </summary>
    public class TD_5_4_8_Test_30 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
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

        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_5_4_8_Test_30()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        public bool ExecuteTestcase()
        {
            bool bStatus = false;

            if (testCase.TestResultObject.m_IsSelected == true)
            {

                ObjComm.Start_Service(testCase.TestId);
                ObjComm.StartTestCase(38, 1, CoilType.REFERENCE_COIL, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.MoveCoilTogether, CoilType.REFERENCE_COIL, true, true);
                ObjComm.Pol_UserInteractions(TestAction.DetectStartConditions, CoilType.REFERENCE_COIL, true, true);
                // Uses the five-minute timing parameter instead of three, and expects only the BPP
                // message listed by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, 0, AddStatusMsgs());
                if (ModuleHelper.IsSkip_testCase == true)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.REFERENCE_COIL));
                ObjComm.Stop_Service(testCase.TestId);

            }


            return bStatus;
        }

        /// <summary>
        /// Same three-way branching as the other two cases.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qIT = testCase.TestResultObject;

                    if (qIT.TestResult == TestResult.SKIPPED)
                    {
                        qIT.TestResult = TestResult.NOT_TESTED;
                    }
                    else
                        bStatus = ValidateSubtest1(qIT);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeDetail, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// When a power transfer phase is found it adds s81 and then s83. Otherwise it adds only
        /// s81, marked ERROR.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool bStatus = false;
            try
            {
                QITestResult s81 = new QITestResult("5.4.8: Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) with TPR_1A (first)", 1);
                QITestResult s82 = new QITestResult("5.4.8:  Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) with TPR_1A (second)", 2);
                QITestResult s83 = new QITestResult("5.4.8:  Verify charging in progress indication from BSUT", 3);
                QIPhaseControl qpc;
                // The power transfer search passes 15 where 5.4.6 and 5.4.7 pass 5.
                qpc = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 15, MsgType.MSR_MSG_PRU_STATIC);
                if (qpc != null)
                {
                    // Looks up the identification and configuration phase that precedes the power
                    // transfer phase's index.
                    qpc = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.IDENTIFICATION_AND_CONFIGURATION_PHASE, qpc.index);
                   

                    // Judged over the whole capture against 4.2. A false result is ERROR.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(s81, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2, false))
                        s81.UpdateTestResult(TestResult.PASS);
                    else
                        s81.UpdateTestResult(TestResult.ERROR);
                    testobj.AddTest(s81);

                   // The charging indication is left for the operator to check visually; s83
                   // passes only when the operator answers PASS.
                   AppFrameWork.StatusWindow.Status = "Verify charging in progress indication from BSUT, then confirm fail / pass.";
                    // ShowMessage returns the operator's reply, so validation waits on a person
                    // before s83 is added. The result comes from SelectedComboBoxValue compared
                    // exactly with "PASS". Any other value, including different casing, records
                    // FAIL.
                    WebUIMessageReply chargingReply = FWAppObj.FWHost.ShowMessage("Verify charging in progress indication from BSUT, then confirm fail / pass.", null,
                                                             ModuleHelper.AppName, new List<string> { "PASS", "FAIL" });
                    s83.UpdateTestResult(chargingReply.SelectedComboBoxValue == "PASS" ? TestResult.PASS : TestResult.FAIL);
                    testobj.AddTest(s83);

                }
                else
                {
                    s81.UpdateTestResult(TestResult.ERROR);
                    s81.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(s81);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeDetail, "5.4.8: ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// A single element with count 1: the wait concerns communication only, and no EPT message
        /// is expected.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> LStatusMsgElement = new List<StatusMessageElement>();
            StatusMessageElement SMPCE = new StatusMessageElement(MsgType.MSR_MSG_BPP, false, 1
                                        , MsgDecodedEnum.android_reset_SSMS);
            SMPCE.strReceivedExpData = "Tester established Communication with BSUT.";
            SMPCE.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            LStatusMsgElement.Add(SMPCE);
            return new StatusMessage(LStatusMsgElement, 1);
        }
    }
}
