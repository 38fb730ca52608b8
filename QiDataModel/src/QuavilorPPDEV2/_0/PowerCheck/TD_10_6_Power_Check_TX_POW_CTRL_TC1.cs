/*
 * Runs one power-check compliance case against a transmitter and grades the captured session as a
 * tree of subresults. The constructor binds the shared tester communication object and an empty
 * capture list. ExecuteTestcase starts the service, prompts the operator to swap the receiver for
 * the base station under test, and waits on the status messages built by AddStatusMsgs. It then
 * stores the captured messages as one QIvalidationhelper and stops the service. ValidateTest hands
 * the first stored capture to ValidateTest1, which finds the power transfer phase and works
 * through nested checks, adding a QITestResult to the case's result object at each step.
 * ExecuteTestcase must run before ValidateTest, or validation records only a setup failure.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

// Import libraries from the Appframework

using AppFrameWork;

using TelroTra;

using QiDataModel.QITestCases;

namespace QiDataModel.QuavilorPPDEV2._0.PowerCheck
{
    /// <summary>
    /// Compliance test TD 10.6 for a transmitter. ExecuteTestcase captures the session, and
    /// ValidateTest checks it in a fixed order: regulation, 250/500 mA load steps, proprietary
    /// requests and responses, authentication, then 11 V regulation and the 1300 mA load.
    /// </summary>
    public class TD_10_6_Power_Check_TX_POW_CTRL_TC1 : iTestCase
    {

        #region "======== OBJECT Declarations ========"

        /// <summary>
        /// Set in the constructor from the shared tester configuration. Every start, stop, wait,
        /// operator prompt and helper lookup in both phases goes through the ObjComm property that
        /// wraps it, so replacing it through that property redirects all of them.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;     // Communication object

        /// <summary>
        /// Holds the test id and the result object. ExecuteTestcase and ValidateTest both read it
        /// directly, so it must be assigned through testCase before either of them runs.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Carries captures from ExecuteTestcase to ValidateTest. The constructor creates it empty,
        /// so its Count tells ValidateTest whether any capture exists at all.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        /// <summary>
        /// Test Case Details object.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Get or Set the Communication object  which holds all the user and system settings.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Replacing this list changes what ValidateTest grades. ValidateTest reads Count on it, so
        /// it is expected to be non-null whenever validation runs.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// testObj stays null here, so testCase must be assigned after construction and before
        /// either phase runs.
        /// </summary>
        public TD_10_6_Power_Check_TX_POW_CTRL_TC1()
        {
            // Uses the shared tester communication object, so settings and the captured stream
            // come from the one global instance.
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Each instance gets its own list, so captures held by one instance are not graded by
            // another.
            this._qivalidation = new List<QIvalidationhelper>();
        }

        #region Methods
        /// <summary>
        /// Drives the hardware side only. It opens the capture service, runs the operator steps and
        /// the wait when the case is selected, stores what was captured, and records no verdict
        /// itself.
        /// </summary>
        public bool ExecuteTestcase()
        {

            bool functionReturnValue = false;
            // The service is started and stopped even when the test is not selected, so an
            // unselected run leaves no captured messages and validation reports FAIL.
            ObjComm.Start_Service(testObj.TestId.ToString(), null, false, 0x5f);
            // The selection flag is read from the result object, so the same object that carries
            // the verdict also decides whether any stimulus or capture happens.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts test 6 of the TX section of the vendor power extension. The meaning of
                // the boolean flags is defined by the controller.
                ObjComm.startTestCaseQuavilorPpdeV20(6, CoilType.TX, SectionID_PPDE_2_0._1, true, true, true);
                // The receiver is removed before the base station under test is added, with a 500
                // ms gap, so the capture starts from a fresh placement.
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.RX);
                ObjComm.WaitFor(500);
                // Add_BSUT is the last operator step before the blocking wait, and the wait's
                // status messages are what show that the base station under test is communicating.
                ObjComm.Pol_UserInteractions(TestAction.Add_BSUT, CoilType.TX);
                // Blocks until the status messages below are seen, or until the five-minute limit
                // runs out. The 60 and the update count are passed through as the controller
                // expects them.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Takes the captured messages whether or not the wait succeeded; an incomplete
                // capture shows up as missing packets during validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,CoilType.TX));
                
            }
            // Stop uses the same test id string as Start, so the pair brackets one session. There
            // is no finally block, so an exception thrown in the selected branch leaves this call
            // unreached.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // Always false; the outcome is decided later in ValidateTest.
            return functionReturnValue;
        }

        /// <summary>
        /// Grades the stored capture and commits the verdict to testCase.TestResultObject. The
        /// verdict lives in that object; the bool passed back is only what ValidateTest1 returns.
        /// </summary>
        public bool ValidateTest()
        {

            bool functionReturnValue = false;

            // Nothing was captured when the test was not selected or ExecuteTestcase never ran;
            // that reports FAIL with a setup hint.
            if(qIvalidationhelpers.Count>0)
            {
                // Only the first capture is validated; a second run of ExecuteTestcase adds
                // another entry that is never read.
                functionReturnValue = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Writes the overall result back into the same result object, presumably so the
                // status built from the subtests is committed.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                //if cannot capture the msgs
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                // Gives the operator the reason for the FAIL recorded just above. No subresults
                // are added on this branch, so the report holds only this top-level status.
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }            
            
            // ValidateTest1 returns false on every path, and this branch leaves the value false
            // too, so this method returns false whether or not a capture existed.
            return functionReturnValue;
            
        }

        /// <summary>
        /// Adds one subresult per step to qITest. Each check depends on the one before it, so the
        /// report stops at the first missing message.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;

            try
            {
                // Initialize the Test
                QITestResult RegulVol_Result = new QITestResult("TD_10_6 : Regulate to 5.5V", 1);
                // The trailing numbers are subtest indices; they are not in report order, and
                // 0x12, 0x10 and 17 go to the checks added later.
                QITestResult curr_250_Result = new QITestResult("TD_10_6 : Switch load current to 250mA", 17);
                // 0x12 is 18. This result grades the control error window between the 250 mA and
                // 500 mA load steps and is added right after the 500 mA result.
                QITestResult prop28_0C_failpckt_Result = new QITestResult("TD_10_6 : Verify 10 consequent control error packets between Load", 0x12);
                QITestResult curr_500_Result = new QITestResult("TD_10_6 : Switch load current to 500mA", 2);
                // Grades the control error window that starts at the 500 mA step and ends at
                // Request_PP_TX. Its verdict does not gate the Request_PP_TX check that follows.
                QITestResult prop28_0C_failpckt_empty_Result = new QITestResult("TD_10_6 : Verify 10 consequent control error packets", 3);
                // Graded PASS as soon as Request_PP_TX is found in the chosen phase, and FAIL with
                // a setup hint when it is not.
                QITestResult prop28_0C_Result = new QITestResult("TD_10_6 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                // When a reply to Request_PP_TX is found, its verdict and text are filled in by
                // Verify_PPDE_2_0_Response against the PPME_Response_0C00 expectation.
                QITestResult prop28_0C_Response_Result = new QITestResult("TD_10_6 : Verify PP_TX(0x02 0x01)", 5);
                // Grades the control error window from Request_PP_TX to Request_PP_ID. It shares
                // its title with the other window results, so the report tells them apart only by
                // subtest index.
                QITestResult prop28_01_failpckt_Result = new QITestResult("TD_10_6 : Verify 10 consequent control error packets", 6);
                // Graded PASS when Request_PP_ID is found. Its absence ends the chain, because
                // authentication, PP_SET and the voltage checks all sit inside the found branch.
                QITestResult prop28_01_Result = new QITestResult("TD_10_6 : Verify Request_PP_ID(0x28 0x01 0x00)", 7);
                // Filled by Verify_PPDE_2_0_Response with the PPME_Response_0100 expectation when
                // a reply to Request_PP_ID is found.
                QITestResult prop28_01_Response_Result = new QITestResult("TD_10_6 : Verify PP_ID(0x01 0xB0)", 8);
                // Graded from the firmware KeyResponse assertion's status, not from the
                // authentication list used for the chip signature check.
                QITestResult authVerify_Result = new QITestResult("TD_10_6 : Verify Authentication", 15);
                // 0x10 is 16. Graded by verifying the chip signature carried in the KeyResponse
                // against the two ECC points from the same message.
                QITestResult ChipsignVerify_Result = new QITestResult("TD_10_6 : Verify Chip Signature", 0x10);
                // Grades the PP_SET request. The phase lookup at the start of the chain already
                // required a PP_SET message, so this check runs over a phase chosen for holding
                // one.
                QITestResult prop28_0406_Result = new QITestResult("TD_10_6 : Verify Request_PP_SET(0x28 0x06 0x69)", 9);
                QITestResult prop28_0406_Response_Result = new QITestResult("TD_10_6 : Verify PP_SET(0x0A 0x96)", 10);
                // Graded from the PingedVoltage assertion whose description holds the 11 V level
                // in mV. The mapped timing is not set for this result.
                QITestResult checkRecVol_11V = new QITestResult("TD_10_6 : Verify Rectified Voltage(V1)", 11);
                // Found by an exact 1300 mA match first, then by a tolerance band. Unlike the
                // other load results, it is never mapped to a packet index or timing.
                QITestResult curr_1300mA = new QITestResult("TD_10_6 : Switch load current to 1300mA", 12);
                // Grades the control error packets from the 1300 mA step to the end of the phase.
                // Only a PASS here lets the before-and-after voltage check run.
                QITestResult failpckt_1300mA_Result = new QITestResult("TD_10_6 : Verify 10 consequent control error packets", 13);
                // Compares the rectified voltage sampled 10 s before and 10 s after the 1300 mA
                // step against the 11 V window.
                QITestResult before_after_vol_Result = new QITestResult("TD_10_6 : Record the Rectified Voltage before and after applying load", 14);
                

                // Set once by the phase lookup. The lambdas below close over it together with the
                // load-step messages and request messages they compare against.
                QIPhaseControl PingPhase;

                #region Verify RegulateVol_Result
                {
                    // Picks the power transfer phase that holds the PP_SET proprietary exchange.
                    // Every later check searches only this phase's messages, so a wrong phase
                    // leaves all the checks below unable to find their packets.
                    PingPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.GetCapailitiesRequestResponse, (int)PPDE_Data_Msg_type.PP_SET, MsgDecodedEnum.PPDEResponse_QX_ProprietaryData, false);
                    // A null phase means no power transfer phase holding PP_SET was found. The
                    // else branch then records the 5.5 V result as FAIL with a PP_SET hint, and no
                    // other result is added.
                    if ((PingPhase != null))
                    {
                        // Checks the regulated voltage against 5.5 V. Every load, packet and
                        // voltage check below runs only when this passes; when it fails, only this
                        // result is recorded.
                        ObjComm.objhelper.validateVR(RegulVol_Result, PingPhase.qIMsgs, 5.5, 5, true);
                        // The 5.5 V result is added before its verdict is read, so the report
                        // holds it even when the chain stops right here.
                        qITest.AddTest(RegulVol_Result);
                        // Each step in this chain is checked only after the step before it is
                        // found, so the first missing item ends the report at its FAIL entry.
                        if ((RegulVol_Result.TestResult == TestResult.PASS))
                        {

                            #region Verify first current 250mA
                            {
                                // Needs an assertion at exactly 250 mA. Unlike the 500 mA and 1300
                                // mA steps, there is no tolerance fallback, so a slightly off load
                                // value fails this step and ends the chain.
                                AssersionMsg msg_250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250d);
                                if ((msg_250mA != null))
                                {
                                    curr_250_Result.UpdateTestResult(TestResult.PASS);
                                    // String.Format gets one already-joined string and no
                                    // arguments, so it returns the text unchanged as long as the
                                    // text holds no braces.
                                    curr_250_Result.UpdateTestDesc(String.Format("Tester applied 250mA load current at " + ModuleHelper.FormatTime(msg_250mA.dStartTime, Units.MS)));
                                    // Links the result to the load assertion's packet index and
                                    // its start and stop times, so the report can point at the
                                    // moment the load was applied.
                                    ModuleHelper.Map_TestResult_Index_Timing(curr_250_Result, msg_250mA.GlobalPktIndex, msg_250mA.dStartTime, msg_250mA.dStopTime);
                                    qITest.AddTest(curr_250_Result);
                                    #region Verify prop28_0C_failpckt_Result
                                    {

                                        // The exact match is tried first, so an assertion at
                                        // exactly 500 mA wins over any nearby one the fallback
                                        // would accept.
                                        AssersionMsg msg_500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500d);
                                        // The fallback asks for an assertion between 490 and 510
                                        // mA, a band of 10 mA either side, which is 2 % of 500 mA.
                                        if (msg_500mA == null)
                                            msg_500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500d - 10, 500d + 10);
                                        if ((msg_500mA != null))
                                        {
                                            curr_500_Result.UpdateTestResult(TestResult.PASS);
                                            curr_500_Result.UpdateTestDesc(String.Format("Tester applied 500mA load current at " + ModuleHelper.FormatTime(msg_500mA.dStartTime, Units.MS)));
                                            ModuleHelper.Map_TestResult_Index_Timing(curr_500_Result, msg_500mA.GlobalPktIndex, msg_500mA.dStartTime, msg_500mA.dStopTime);
                                            qITest.AddTest(curr_500_Result);
                                            // Counts control error packets whose start falls
                                            // between the 250 mA and 500 mA load steps, both ends
                                            // included. Ten or more pass; the packets are counted,
                                            // not checked for being back to back.
                                            List<QIMsg> list = PingPhase.qIMsgs.FindAll(x => x.dStartTime >= msg_250mA.dStartTime && x.dStartTime <= msg_500mA.dStartTime && x.msgType == MsgType.ControlError);
                                            // The verdict here does not gate what follows. With,
                                            // for example, nine packets in the window, this result
                                            // is FAIL but the Request_PP_TX lookup below still
                                            // runs.
                                            if (list.Count >= 10)
                                            {
                                                prop28_0C_failpckt_Result.UpdateTestResult(TestResult.PASS);
                                                prop28_0C_failpckt_Result.UpdateTestDesc(String.Format("Tester sent 10 consequent control error packets between 250mA and 500mA"));
                                                // The mapped timing covers the first through last
                                                // packet in the window, not just the first ten.
                                                ModuleHelper.Map_TestResult_Index_Timing(prop28_0C_failpckt_Result, list.First().GlobalPktIndex, list.First().dStartTime, list.Last().dStopTime);
                                                qITest.AddTest(prop28_0C_failpckt_Result);            
                                            }
                                            else
                                            {
                                                // A short count is recorded as FAIL and added to the
                                                // report, and the chain then goes on to the
                                                // proprietary requests exactly as it does after a
                                                // PASS.
                                                prop28_0C_failpckt_Result.UpdateTestResult(TestResult.FAIL);
                                                prop28_0C_failpckt_Result.UpdateTestDesc(String.Format("Tester failed to send 10 consequent control error packets between 250mA and 500mA"));
                                                qITest.AddTest(prop28_0C_failpckt_Result);
                                            }
                                            // Declared at this level but assigned and read only
                                            // inside the Request_PP_TX found branch.
                                            QIMsg Proprietary_0C_response = null;
                                            // Declared outside the region below so the later
                                            // Request_PP_ID window can read its start time. The
                                            // value passed as the last argument selects the
                                            // Request_PP_TX data type.
                                            QIMsg Prop28_0C = ObjComm.objhelper.GetExpectedQIMessage(PingPhase.qIMsgs, MsgType.GetCapailitiesRequestResponse, MsgDecodedEnum.PPDEResponse_QX_ProprietaryData, (double)PPDE_Data_Msg_type.Request_PP_TX);
                                            #region Verify the prop28_0C_Result
                                            {
                                                if (Prop28_0C != null)
                                                {
                                                    // Same count of at least ten control error packets,
                                                    // but in the window from the 500 mA step to
                                                    // Request_PP_TX.
                                                    List<QIMsg> list1 = PingPhase.qIMsgs.FindAll(x => x.dStartTime >= msg_500mA.dStartTime && x.dStartTime <= Prop28_0C.dStartTime && x.msgType == MsgType.ControlError);
                                                    // For example, with the 500 mA step at 3.0 s and
                                                    // Request_PP_TX at 5.2 s, only ControlError packets
                                                    // starting from 3.0 s through 5.2 s in the chosen
                                                    // phase are counted.
                                                    if (list1.Count >= 10)
                                                    {
                                                        prop28_0C_failpckt_empty_Result.UpdateTestResult(TestResult.PASS);
                                                        prop28_0C_failpckt_empty_Result.UpdateTestDesc(String.Format("Tester sent 10 consequent control error packets before sending Request_PP_TX"));
                                                        ModuleHelper.Map_TestResult_Index_Timing(prop28_0C_failpckt_empty_Result, list1.First().GlobalPktIndex, list1.First().dStartTime, list1.Last().dStopTime);
                                                        qITest.AddTest(prop28_0C_failpckt_empty_Result);
                                                    }
                                                    else
                                                    {
                                                        prop28_0C_failpckt_empty_Result.UpdateTestResult(TestResult.FAIL);
                                                        prop28_0C_failpckt_empty_Result.UpdateTestDesc(String.Format("Tester failed to send 10 consequent control error packets before sending Request_PP_TX"));
                                                        qITest.AddTest(prop28_0C_failpckt_empty_Result);
                                                    }
                                                    // Request_PP_TX is graded after its window check, so
                                                    // in the report the window result comes before the
                                                    // request it leads up to.
                                                    prop28_0C_Result.UpdateTestResult(TestResult.PASS);
                                                    prop28_0C_Result.UpdateTestDesc(String.Format("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28_0C.dStartTime, Units.MS)));
                                                    ModuleHelper.Map_TestResult_Index_Timing(prop28_0C_Result, Prop28_0C.GlobalPktIndex, Prop28_0C.dStartTime, Prop28_0C.dStopTime);
                                                    qITest.AddTest(prop28_0C_Result);
                                                    #region Verify te_Prop28_0C_Response_Result
                                                    {
                                                        // Pairs the request with its reply by passing the
                                                        // request message itself, so the search is tied to
                                                        // this specific Request_PP_TX.
                                                        Proprietary_0C_response = ObjComm.objhelper.GetQImessageResponse_PPDE(PingPhase.qIMsgs, MsgType.GetCapailitiesRequestResponse, Prop28_0C);
                                                        if ((Proprietary_0C_response != null))
                                                        {
                                                            // The response result's verdict and text are set
                                                            // inside Verify_PPDE_2_0_Response; here the result
                                                            // is only added to the report.
                                                            ObjComm.objhelper.Verify_PPDE_2_0_Response(Proprietary_0C_response, MsgType.PPME_Response_0C00, prop28_0C_Response_Result);
                                                            qITest.AddTest(prop28_0C_Response_Result);
                                                        }
                                                        else
                                                        {
                                                            // With no reply found, Request_PP_TX itself stays
                                                            // PASS and only the response result is FAIL.
                                                            prop28_0C_Response_Result.UpdateTestDesc(String.Format("Response message for Request_PPTX was not found."));
                                                            prop28_0C_Response_Result.UpdateTestResult(TestResult.FAIL);
                                                            qITest.AddTest(prop28_0C_Response_Result);
                                                        }
                                                    }
                                                    #endregion
                                                }
                                                else
                                                {
                                                    // When Request_PP_TX is missing, only this FAIL is
                                                    // added for it, and the code still goes on to look
                                                    // up Request_PP_ID.
                                                    prop28_0C_Result.UpdateTestResult(TestResult.FAIL);
                                                    prop28_0C_Result.UpdateTestDesc(String.Format("Tester failed to Request_PP_TX packet, verify the setup and rerun."));
                                                    qITest.AddTest(prop28_0C_Result);
                                                }
                                            }
                                            #endregion
                                            // Assigned only when Request_PP_ID is found, and read
                                            // only inside that branch.
                                            QIMsg Proprietary_01_response = null;
                                            #region Verify the prop28_01_Result
                                            {
                                                // Looked up on its own, not after Request_PP_TX, so
                                                // it can be found even when Request_PP_TX was not.
                                                QIMsg Prop28_01 = ObjComm.objhelper.GetExpectedQIMessage(PingPhase.qIMsgs, MsgType.GetCapailitiesRequestResponse, MsgDecodedEnum.PPDEResponse_QX_ProprietaryData, (double)PPDE_Data_Msg_type.Request_PP_ID);
                                                if (Prop28_01 != null)
                                                {
                                                    // This window starts at Request_PP_TX, so it is
                                                    // reached only when Prop28_0C is non-null; the
                                                    // Request_PP_ID branch uses Prop28_0C without its
                                                    // own null check. If Request_PP_TX is missing, the
                                                    // lambda would throw and the catch below would end
                                                    // validation.
                                                    List<QIMsg> list3 = PingPhase.qIMsgs.FindAll(x => x.dStartTime >= Prop28_0C.dStartTime && x.dStartTime <= Prop28_01.dStartTime && x.msgType == MsgType.ControlError);
                                                    // Same rule as the earlier windows: ten or more
                                                    // ControlError packets between the two requests
                                                    // pass, fewer fail, and the chain continues either
                                                    // way.
                                                    if (list3.Count >= 10)
                                                    {
                                                        prop28_01_failpckt_Result.UpdateTestResult(TestResult.PASS);
                                                        prop28_01_failpckt_Result.UpdateTestDesc(String.Format("Tester sent 10 consequent control error packets inbetween Proprietary packets"));
                                                        ModuleHelper.Map_TestResult_Index_Timing(prop28_01_failpckt_Result, list3.First().GlobalPktIndex, list3.First().dStartTime, list3.Last().dStopTime);
                                                        qITest.AddTest(prop28_01_failpckt_Result);
                                                    }
                                                    else
                                                    {
                                                        prop28_01_failpckt_Result.UpdateTestResult(TestResult.FAIL);
                                                        prop28_01_failpckt_Result.UpdateTestDesc(String.Format("Tester failed to send 10 consequent control error packets inbetween Proprietary packets"));
                                                        qITest.AddTest(prop28_01_failpckt_Result);
                                                    }
                                                    // Request_PP_ID is graded PASS after its window
                                                    // check, so the window result precedes it in the
                                                    // report.
                                                    prop28_01_Result.UpdateTestResult(TestResult.PASS);
                                                    prop28_01_Result.UpdateTestDesc(String.Format("Tester sent Request_PP_ID at " + ModuleHelper.FormatTime(Prop28_01.dStartTime, Units.MS)));
                                                    ModuleHelper.Map_TestResult_Index_Timing(prop28_01_Result, Prop28_01.GlobalPktIndex, Prop28_01.dStartTime, Prop28_01.dStopTime);
                                                    qITest.AddTest(prop28_01_Result);
                                                    #region Verify prop28_01_Response_Result
                                                    {
                                                        // Pairs Request_PP_ID with its reply by passing the
                                                        // request message itself.
                                                        Proprietary_01_response = ObjComm.objhelper.GetQImessageResponse_PPDE(PingPhase.qIMsgs, MsgType.GetCapailitiesRequestResponse, Prop28_01);
                                                        if ((Proprietary_01_response != null))
                                                        {
                                                            // PPME_Response_0100 is the expectation the reply to
                                                            // Request_PP_ID is checked against.
                                                            ObjComm.objhelper.Verify_PPDE_2_0_Response(Proprietary_01_response, MsgType.PPME_Response_0100, prop28_01_Response_Result);
                                                            qITest.AddTest(prop28_01_Response_Result);
                                                        }
                                                        else
                                                        {
                                                            // With no reply found, Request_PP_ID stays PASS and
                                                            // the authentication and PP_SET checks still run.
                                                            prop28_01_Response_Result.UpdateTestDesc(String.Format("Response message for Request_PPID was not found."));
                                                            prop28_01_Response_Result.UpdateTestResult(TestResult.FAIL);
                                                            qITest.AddTest(prop28_01_Response_Result);
                                                        }
                                                    }
                                                    #endregion
                                                    #region Verify authValidation msgs
                                                    {

                                                        // The KeyResponse comes from the stream service's
                                                        // authentication list, not from this capture's
                                                        // helper. The throwaway QITestResult means any
                                                        // result that lookup records is not added to the
                                                        // report.
                                                        AuthMsg authmsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.KeyResponse);
                                                        // A null result means no KeyResponse was in the
                                                        // authentication list, and this is the only path
                                                        // that grades the chip signature FAIL.
                                                        if ((authmsg != null))
                                                        {
                                                            // A new engine is created for each signature check
                                                            // and is used only for the call below.
                                                            CertificateEngine certEngine = new CertificateEngine();
                                                            // Only the element count is checked here, not which
                                                            // elements are present, before the three named
                                                            // elements are read.
                                                            if ((authmsg.msgElements.Count > 0))
                                                            {
                                                                // The chip signature is checked against the two ECC
                                                                // points from the same KeyResponse. A bad signature
                                                                // or an empty element list gives NoResult rather
                                                                // than FAIL; FAIL is kept for a missing KeyResponse.
                                                                if (certEngine.VerifyQuavilorChipSignature(authmsg.msgElements.GetMsgElement(MsgDecodedEnum.Auth4_ChipSignature).PayloadBytes, authmsg.msgElements.GetMsgElement(MsgDecodedEnum.Auth2_ECC_PT_1).PayloadBytes, authmsg.msgElements.GetMsgElement(MsgDecodedEnum.Auth3_ECC_PT_2).PayloadBytes))
                                                                {
                                                                    ChipsignVerify_Result.UpdateTestResult(TestResult.PASS);
                                                                    // The timing comes from the first protocol message
                                                                    // that makes up the KeyResponse.
                                                                    ModuleHelper.Map_TestResult_Index_Timing(ChipsignVerify_Result, authmsg.QiMsgs.First().GlobalPktIndex, authmsg.QiMsgs.First().dStartTime, authmsg.QiMsgs.First().dStopTime);
                                                                    ChipsignVerify_Result.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                                    qITest.AddTest(ChipsignVerify_Result);
                                                                }
                                                                else
                                                                {
                                                                    // An invalid signature is graded NORESULT and the
                                                                    // chain carries on to the firmware authentication
                                                                    // check.
                                                                    ChipsignVerify_Result.UpdateTestResult(TestResult.NORESULT);
                                                                    ChipsignVerify_Result.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                                    qITest.AddTest(ChipsignVerify_Result);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The empty-element case reuses the
                                                                // invalid-signature text, so the report does not
                                                                // tell the two apart.
                                                                ChipsignVerify_Result.UpdateTestResult(TestResult.NORESULT);
                                                                ChipsignVerify_Result.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                                qITest.AddTest(ChipsignVerify_Result);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A missing KeyResponse is FAIL for the chip
                                                            // signature, but the firmware authentication check
                                                            // below still runs.
                                                            ChipsignVerify_Result.UpdateTestResult(TestResult.FAIL);
                                                            ChipsignVerify_Result.UpdateTestDesc("Key Response is not found in protocol, Verify setup and rerun.");
                                                            qITest.AddTest(ChipsignVerify_Result);
                                                        }
                                                        // Authentication status comes separately from the
                                                        // firmware assertion messages. The check uses the
                                                        // first KeyResponse assertion only, so a later
                                                        // passing one is ignored.
                                                        AssersionMsg authSignagVerify = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.KeyResponse);
                                                        // Find returns the first match in list order, so the
                                                        // earliest KeyResponse assertion decides the result.
                                                        if (authSignagVerify != null)
                                                        {
                                                            // The type test repeats the Find predicate, so only
                                                            // AuthStat decides between PASS and NORESULT here.
                                                            if (authSignagVerify.AuthPktType == Auth_Pkt_Type.KeyResponse && authSignagVerify.AuthStat == Auth_Status.Pass)
                                                            {
                                                                authVerify_Result.UpdateTestResult(TestResult.PASS);
                                                                ModuleHelper.Map_TestResult_Index_Timing(authVerify_Result, authSignagVerify.GlobalPktIndex, authSignagVerify.dStartTime, authSignagVerify.dStopTime);
                                                                authVerify_Result.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                                                qITest.AddTest(authVerify_Result);
                                                            }
                                                            else
                                                            {
                                                                authVerify_Result.UpdateTestResult(TestResult.NORESULT);
                                                                authVerify_Result.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                                                qITest.AddTest(authVerify_Result);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A missing assertion is FAIL, yet the chain still
                                                            // continues to the PP_SET request.
                                                            authVerify_Result.UpdateTestResult(TestResult.FAIL);
                                                            authVerify_Result.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                                            qITest.AddTest(authVerify_Result);
                                                        }
                                                    }
                                                    #endregion
                                                    // Assigned only when PP_SET is found, and read only
                                                    // inside that branch.
                                                    QIMsg Proprietary_0406_response = null;
                                                    #region Verify  prop28_0406_Result
                                                    {
                                                        // The value passed as the last argument selects the
                                                        // PP_SET data type, the same one the phase lookup
                                                        // searched for.
                                                        QIMsg Prop28_0406 = ObjComm.objhelper.GetExpectedQIMessage(PingPhase.qIMsgs, MsgType.GetCapailitiesRequestResponse, MsgDecodedEnum.PPDEResponse_QX_ProprietaryData, (double)PPDE_Data_Msg_type.PP_SET);
                                                        if (Prop28_0406 != null)
                                                        {
                                                            prop28_0406_Result.UpdateTestResult(TestResult.PASS);
                                                            ModuleHelper.Map_TestResult_Index_Timing(prop28_0406_Result, Prop28_0406.GlobalPktIndex, Prop28_0406.dStartTime, Prop28_0406.dStopTime);
                                                            // This timestamp is formatted in µs while the other
                                                            // request timestamps use ms.
                                                            prop28_0406_Result.UpdateTestDesc(String.Format("Tester sent Request_PP_SET message at " + ModuleHelper.FormatTime(Prop28_0406.dStartTime, Units.US)));
                                                            qITest.AddTest(prop28_0406_Result);
                                                            #region Verify prop28_0406_Response_Result
                                                            {
                                                                // Pairs the PP_SET request with its reply by passing
                                                                // the request message itself.
                                                                Proprietary_0406_response = ObjComm.objhelper.GetQImessageResponse_PPDE(PingPhase.qIMsgs, MsgType.GetCapailitiesRequestResponse, Prop28_0406);
                                                                if ((Proprietary_0406_response != null))
                                                                {
                                                                    // PPME_Response_0A96 is the expectation the reply to
                                                                    // PP_SET is checked against. The 11 V and 1300 mA
                                                                    // checks run only when a reply is found.
                                                                    ObjComm.objhelper.Verify_PPDE_2_0_Response(Proprietary_0406_response, MsgType.PPME_Response_0A96, prop28_0406_Response_Result);
                                                                    qITest.AddTest(prop28_0406_Response_Result);
                                                                    // Expected regulated level in mV; the search below
                                                                    // depends on this exact text form.
                                                                    int expectedVolt_mv = 11000;
                                                                    // The 11 V step is found by text: the message
                                                                    // description must contain "11000", the expected
                                                                    // level written in mV.
                                                                    AssersionMsg msg_vol_11v = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == AssertionMessageType.PingedVoltage && x.MsgDesc.Contains(expectedVolt_mv.ToString()));
                                                                    // With no matching assertion, the 11 V result is
                                                                    // FAIL and the 1300 mA checks are skipped.
                                                                    if (msg_vol_11v != null)
                                                                    {
                                                                        // Only max is used in the description below; min
                                                                        // exists because the call has two out parameters.
                                                                        double min = 0;
                                                                        double max = 0;
                                                                        // The min and max come from input 2 over 2.0 s
                                                                        // starting 0.1 s after the 11 V message; only max is
                                                                        // reported. The result is set to PASS whenever the
                                                                        // message is found, whatever the measured value.
                                                                        AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg_vol_11v.dStartTime + 0.1, 2.0, out min, out max);
                                                                        // PASS only records that the 11 V assertion exists;
                                                                        // the measured max is printed for the operator to
                                                                        // read.
                                                                        checkRecVol_11V.UpdateTestResult(TestResult.PASS);
                                                                        checkRecVol_11V.UpdateTestDesc(String.Format("TPR voltage is regulated to 11V, Measured value is: " + ModuleHelper.FormatVolt(max) + ", measured at: " + ModuleHelper.FormatTime(msg_vol_11v.dStartTime, Units.MS)));
                                                                        #region Verify curr_1300mA
                                                                        {
                                                                            // Exact 1300 mA is tried first, then the fallback
                                                                            // band of 1274 to 1326 mA, which is 26 mA either
                                                                            // side, 2 % of 1300 mA.
                                                                            AssersionMsg msg_1300mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 1300d);
                                                                            if (msg_1300mA == null)
                                                                                msg_1300mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 1300d - 26, 1300d + 26);
                                                                            if ((msg_1300mA != null))
                                                                            {
                                                                                // This result gets a description and verdict but no
                                                                                // packet mapping, unlike the 250 mA and 500 mA
                                                                                // results.
                                                                                curr_1300mA.UpdateTestDesc(String.Format("Tester applied 1300mA load current at " + ModuleHelper.FormatTime(msg_1300mA.dStartTime, Units.MS)));
                                                                                curr_1300mA.UpdateTestResult(TestResult.PASS);
                                                                                qITest.AddTest(curr_1300mA);
                                                                                // Unlike the earlier windows, this one has no upper
                                                                                // bound: every control error packet from the 1300 mA
                                                                                // step to the end of the capture counts toward the
                                                                                // ten.
                                                                                List<QIMsg> list_1300mA_Incomplete = PingPhase.qIMsgs.FindAll(x => x.dStartTime >= msg_1300mA.dStartTime && x.msgType == MsgType.ControlError);
                                                                                // Count() is the LINQ extension; it gives the same
                                                                                // value as Count on a List.
                                                                                if (list_1300mA_Incomplete.Count() >= 10)
                                                                                {
                                                                                    // Only this PASS leads to the before-and-after
                                                                                    // voltage check; a short count ends the chain with
                                                                                    // FAIL.
                                                                                    failpckt_1300mA_Result.UpdateTestResult(TestResult.PASS);
                                                                                    failpckt_1300mA_Result.UpdateTestDesc(String.Format("Tester sent 10 consequent control error packets before sending Request_PP_TX"));
                                                                                    ModuleHelper.Map_TestResult_Index_Timing(failpckt_1300mA_Result, list_1300mA_Incomplete.First().GlobalPktIndex, list_1300mA_Incomplete.First().dStartTime, list_1300mA_Incomplete.Last().dStopTime);
                                                                                    qITest.AddTest(failpckt_1300mA_Result);
                                                                                    #region Verify before_after_vol_Result
                                                                                    {
                                                                                        // Samples input 2 averaged over a 0.1 s window
                                                                                        // starting 10 s before the 1300 mA step; the next
                                                                                        // line takes the same window 10 s after it. With the
                                                                                        // step at 42.0 s the windows start at 32.0 s and
                                                                                        // 52.0 s.
                                                                                        double rec_vol1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg_1300mA.dStartTime - 10, 0.1);
                                                                                        double rec_vol2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg_1300mA.dStartTime + 10, 0.1);
                                                                                        // Pass needs both samples inside 11 V ±5 %, i.e.
                                                                                        // 10.45 V to 11.55 V, matching the limit printed in
                                                                                        // the description below; 0.55 is 5 % of 11.
                                                                                        if (rec_vol1 >= (11 - 0.55) && rec_vol1 <= (11 + 0.55) && rec_vol2 >= (11 - 0.55) && rec_vol2 <= (11 + 0.55))
                                                                                            before_after_vol_Result.UpdateTestResult(TestResult.PASS);
                                                                                        else
                                                                                            before_after_vol_Result.UpdateTestResult(TestResult.NORESULT);
                                                                                        // Both descriptions are written one after another;
                                                                                        // whether the second replaces or adds to the first
                                                                                        // depends on UpdateTestDesc.
                                                                                        before_after_vol_Result.UpdateTestDesc(String.Format("Recorded voltage 10s before applying 1300mA is = " + ModuleHelper.FormatVolt(rec_vol1, Units.MS) + "Limit[10.45V ~ 11.55V], Measured at " + ModuleHelper.FormatTime(msg_1300mA.dStartTime - 10, Units.US)));
                                                                                        before_after_vol_Result.UpdateTestDesc(String.Format("Recorded voltage 10s after applying 1300mA is = " + ModuleHelper.FormatVolt(rec_vol2, Units.MS) + "Limit[10.45V ~ 11.55V], Measured at " + ModuleHelper.FormatTime(msg_1300mA.dStartTime + 10, Units.US)));
                                                                                        // Added whether the verdict is PASS or NORESULT, so
                                                                                        // a voltage outside the window never appears as
                                                                                        // FAIL.
                                                                                        qITest.AddTest(before_after_vol_Result);
                                                                                    }
                                                                                    #endregion
                                                                                }
                                                                                else
                                                                                {
                                                                                    // A short count after the 1300 mA step ends the
                                                                                    // chain here, and the before-and-after voltage
                                                                                    // result is never added.
                                                                                    failpckt_1300mA_Result.UpdateTestResult(TestResult.FAIL);
                                                                                    failpckt_1300mA_Result.UpdateTestDesc(String.Format("Tester failed to send 10 consequent control error packets before sending Request_PP_TX"));
                                                                                    qITest.AddTest(failpckt_1300mA_Result);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Without a 1300 mA assertion in either band, only
                                                                                // this FAIL is added, followed by the 11 V result.
                                                                                curr_1300mA.UpdateTestDesc(String.Format("Tester failed to apply 1300mA load current, verify the setup and rerun."));
                                                                                curr_1300mA.UpdateTestResult(TestResult.FAIL);
                                                                                qITest.AddTest(curr_1300mA);
                                                                            }
                                                                        }
                                                                        #endregion
                                                                    }
                                                                    else
                                                                    {
                                                                        // Without the 11 V message, none of the 1300 mA
                                                                        // results are produced.
                                                                        checkRecVol_11V.UpdateTestResult(TestResult.FAIL);
                                                                        checkRecVol_11V.UpdateTestDesc(String.Format("TPR voltage is not regulated to 11V, verify the setup and rerun."));
                                                                    }
                                                                    // The 11 V result is added after the 1300 mA checks,
                                                                    // so it appears after them in the report.
                                                                    qITest.AddTest(checkRecVol_11V);
                                                                }
                                                                else
                                                                {
                                                                    // A missing PP_SET reply leaves the 11 V and 1300 mA
                                                                    // results out of the report.
                                                                    prop28_0406_Response_Result.UpdateTestDesc(String.Format("Response message PP_SET was not found."));
                                                                    prop28_0406_Response_Result.UpdateTestResult(TestResult.FAIL);
                                                                    qITest.AddTest(prop28_0406_Response_Result);
                                                                }
                                                            }
                                                            #endregion
                                                        }
                                                        else
                                                        {
                                                            // A missing PP_SET request ends the chain after the
                                                            // authentication results.
                                                            prop28_0406_Result.UpdateTestDesc(String.Format("Tester failed to initiate Request_PP_SET."));
                                                            prop28_0406_Result.UpdateTestResult(TestResult.FAIL);
                                                            qITest.AddTest(prop28_0406_Result);
                                                        }
                                                    }
                                                    #endregion
                                                }
                                                else
                                                {
                                                    // A missing Request_PP_ID ends the chain:
                                                    // authentication, PP_SET and the voltage checks all
                                                    // sit inside the found branch above.
                                                    prop28_01_Result.UpdateTestResult(TestResult.FAIL);
                                                    prop28_01_Result.UpdateTestDesc(String.Format("Tester failed to send Request_PP_ID packet, verify the setup and rerun."));
                                                    qITest.AddTest(prop28_01_Result);
                                                }
                                            }
                                            #endregion
                                        }
                                        else
                                        {
                                            // A missing 500 mA step ends the chain, so no control
                                            // error window, proprietary request or authentication
                                            // result is added.
                                            curr_500_Result.UpdateTestResult(TestResult.FAIL);
                                            curr_500_Result.UpdateTestDesc(String.Format("Tester failed to apply 500mA load current, Verify the setup and rerun."));
                                            qITest.AddTest(curr_500_Result);
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // A missing exact 250 mA step ends the chain right after the
                                    // 5.5 V result.
                                    curr_250_Result.UpdateTestResult(TestResult.FAIL);
                                    curr_250_Result.UpdateTestDesc(String.Format("Tester failed to apply 250mA load current, Verify the setup and rerun."));
                                    qITest.AddTest(curr_250_Result);
                                }
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        // The text points at PP_SET because the phase lookup searched for that
                        // message, even though it is the 5.5 V result that records the failure.
                        RegulVol_Result.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                        RegulVol_Result.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(RegulVol_Result);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception ends validation here and is only logged. The results added so far
                // stay in the report, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            // Always false; callers must read the verdict from the test result object, not from
            // this return value.
            return functionReturnValue;
        }


        /// <summary>
        /// Builds the live status shown while waiting: first, that control error packets are
        /// arriving, meaning communication is up; then that a proprietary 0x28 packet has been
        /// sent.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Elements are added in the order of the numbers 1 and 2 passed to them, so list
            // position and order number agree.
            List<StatusMessageElement> _StatusMessageList = new List<StatusMessageElement>();

            // Watches for ControlError messages. The false flag, the order number 1 and the
            // ReceivedPowerPacket decode are passed as StatusMessageElement expects them.
            StatusMessageElement worstCaseMsg = new StatusMessageElement(MsgType.ControlError,
            false, 1, MsgDecodedEnum.ReceivedPowerPacket);
            // The received and not-received texts are the two status lines for this element; the
            // not-received one asks the operator to adjust the coil.
            worstCaseMsg.strReceivedExpData = "Tester established communication with BSUT.";
            worstCaseMsg.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
            _StatusMessageList.Add(worstCaseMsg);

            // Watches for GetCapailitiesRequestResponse messages, the same type the proprietary
            // 0x28 requests are searched under during validation, with order number 2.
            StatusMessageElement ALLProp28Msg = new StatusMessageElement(MsgType.GetCapailitiesRequestResponse,
        false, 2, MsgDecodedEnum.ReceivedPowerPacket);
            ALLProp28Msg.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            ALLProp28Msg.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            _StatusMessageList.Add(ALLProp28Msg);

            // The 2 given here matches the order number of the second element; its exact meaning
            // is defined by StatusMessage.
            StatusMessage testMsg = new StatusMessage(_StatusMessageList, 2);
            
            // A new status set is built on each call; ExecuteTestcase calls this once, as the last
            // argument of the wait.
            return testMsg;

        }
        #endregion

    }

}
