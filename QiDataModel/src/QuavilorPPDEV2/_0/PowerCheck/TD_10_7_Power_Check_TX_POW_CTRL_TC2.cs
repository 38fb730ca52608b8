/*
 * Runs one power-check test case: it drives a tester through a series of load steps, then grades
 * the captured packet log against a fixed list of sub-checks. ExecuteTestcase starts the service
 * and triggers the protocol section. It then steps the load under two coil types, waits for the
 * status messages built by AddStatusMsgs, and stores the capture as a single QIvalidationhelper
 * before stopping the service. ValidateTest must run afterwards; it hands that first stored
 * capture to ValidateTest1. ValidateTest1 locates load steps, proprietary requests and responses,
 * authentication data and rectifier voltages by time and message index, adding one result per
 * reached step to the shared result object. Most steps run only when the event they depend on was
 * found, so a missing early event leaves later checks unrecorded.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QuavilorPPDEV2._0.PowerCheck
{
    /// <summary>
    /// Both ExecuteTestcase and ValidateTest dereference testCase (TestId and TestResultObject),
    /// and nothing in this class assigns it, so it must be set before either is called.
    /// </summary>
    public class TD_10_7_Power_Check_TX_POW_CTRL_TC2 : iTestCase
    {
        /// <summary>
        /// Tester communication object taken from GetTesterCommCfgObject in the constructor; every
        /// tester command, wait, capture and helper lookup in this class goes through it via
        /// ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backed by testObj, which starts null; the run, the grading and the exception log all
        /// read from it.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        TestCaseDetails testObj=null;


        /// <summary>
        /// Capture store appended to by ExecuteTestcase; ValidateTest reads only element 0, so
        /// whatever sits first in the list is what gets graded.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Creating the empty list here lets ValidateTest test Count directly: when ExecuteTestcase
        /// skipped the selected branch or was never called, the count is 0 and the test is reported
        /// NA.
        /// </summary>
        public TD_10_7_Power_Check_TX_POW_CTRL_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the run for the same TestId, and the stop runs
        /// whether or not the test is selected; a deselected test therefore opens and closes the
        /// service but adds no capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            var bret = false;

            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            // Only a selected test drives the tester and records messages; otherwise the capture
            // list stays as it was.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts the protocol section under Protocol7 with coil type Ctyp2 and the section
                // identifier for this check; the flags and the trailing null are passed as given.
                ObjComm.startTestCaseQuavilorPpdeV20(ConstantsHelper.Protocol7, CoilType.Ctyp2, SectionID_PPDE_2_0.PWRCHK_TD107_Activate_TX_Power_Control_without_Success, true, true, true, null);

                // The 250 mA step is issued with Ctyp1 and the 500 mA step with Ctyp2, 500 ms
                // apart. ValidateTest1 later finds these steps again in the firmware assertion
                // messages by their load values, not by this call order.
                ObjComm.Pol_UserInteractions(TestAction.OCF_ILIM_Results_250_MA,CoilType.Ctyp1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.OCF_ILIM_Results_500_MA, CoilType.Ctyp2, true, true);
                // Waits using the five-minute delay from QITimingParameters and the firmware
                // update count, watching for the packet kinds listed by AddStatusMsgs; the first
                // argument 60 is passed unchanged.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the updated messages with ComplianceSubtestEnum.NONE and Ctyp2. This entry
                // supplies the QIPhaseControl and FWassersionMsgs lists that ValidateTest1
                // searches.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Ctyp2));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bret;

        }


        /// <summary>
        /// With a capture present, it grades the first one and then calls UpdateTestResult with the
        /// result object's own TestResult, so the overall outcome is whatever ValidateTest1 left on
        /// it. With no capture, it marks the whole test NA and sets a rerun hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (qIvalidationhelpers.Count > 0)
            {
                // Only element 0 is graded; any further captures in the list are ignored.
                bRet = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }


            return bRet;
        }

        /// <summary>
        /// Builds twenty sub-results up front, each tagged with a SubTestEnum value, then walks the
        /// capture in test order. A sub-result is added to qITest only when its step is reached, so
        /// the number of added results shows how far the sequence got. An exception is logged and
        /// ends grading, and any results already added stay in place.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {

                // SubTestEnum values do not follow creation order: the 250 mA step is S_19, the
                // window check after it is S_20, and the chip signature is S_18, so code that
                // sorts by sub-test number sees a different order than this one.
                QITestResult lqitestResult = new QITestResult("TD_10_7 : Regulate to 5.5V", (int)SubTestEnum.S_1);
                QITestResult lqitestResult1 = new QITestResult("TD_10_7 : Switch load current to 250mA", (int)SubTestEnum.S_19);
                QITestResult lqitestResult2 = new QITestResult("TD_10_7 : Verify 10 consequent control error packets between Load", (int)SubTestEnum.S_20);
                QITestResult lqitestResult3 = new QITestResult("TD_10_7 : Switch load current to 500mA", (int)SubTestEnum.S_2);
                QITestResult lqitestResult4 = new QITestResult("TD_10_7 : Verify 10 consequent control error packets", (int)SubTestEnum.S_3);
                QITestResult lqitestResult5 = new QITestResult("TD_10_7 : Verify Request_PP_TX(0x28 0x0C 0x00)", (int)SubTestEnum.S_4);
                QITestResult lqitestResult6 = new QITestResult("TD_10_7 : Verify PP_TX(0x02 0x01)", (int)SubTestEnum.S_5);
                QITestResult lqitestResult7 = new QITestResult("TD_10_7 : Verify 10 consequent control error packets", (int)SubTestEnum.S_6);
                QITestResult lqitestResult8 = new QITestResult("TD_10_7 : Verify Request_PP_ID(0x28 0x01 0x00)", (int)SubTestEnum.S_7);
                QITestResult lqitestResult9 = new QITestResult("TD_10_7 : Verify PP_ID(0x01 0xB0)", (int)SubTestEnum.S_8);
                QITestResult lqitestResult10 = new QITestResult("TD_10_7 : Verify Authentication", (int)SubTestEnum.S_17);
                QITestResult lqitestResult11 = new QITestResult("TD_10_7 : Verify Chip Signature", (int)SubTestEnum.S_18);
                QITestResult lqitestResult12 = new QITestResult("TD_10_7 : Verify Request_PP_SET(0x28 0x06 0x69)", (int)SubTestEnum.S_9);
                QITestResult lqitestResult13 = new QITestResult("TD_10_7 : Verify PP_SET(0x0A 0x96)", (int)SubTestEnum.S_10);
                QITestResult lqitestResult14 = new QITestResult("TD_10_7 : Verify Rectified Voltage V1", (int)SubTestEnum.S_11);
                QITestResult lqitestResult15 = new QITestResult("TD_10_7 : Verify Load current 1300mA", (int)SubTestEnum.S_15);
                QITestResult lqitestResult16 = new QITestResult("TD_10_7 : Verify 10 consequent control error packets", (int)SubTestEnum.S_16);
                QITestResult lqitestResult17 = new QITestResult("TD_10_7 : Verify Load current 500mA", (int)SubTestEnum.S_12);
                QITestResult lqitestResult18 = new QITestResult("TD_10_7 : Verify Request_PP_SET(0x28 0x06 0x05)", (int)SubTestEnum.S_13);
                QITestResult lqitestResult19 = new QITestResult("TD_10_7 : Verify Rectified Voltage V2", (int)SubTestEnum.S_14);

                // Selects the phase-control capture matching the PPDE 2.0 phase-selection type and
                // proprietary messages under Protocol6. All later packet and response searches run
                // over qiphasectrl.qIMsgs. Load steps and rectifier voltages come from
                // FWassersionMsgs instead, and authentication comes from the stream server list.
                var qiphasectrl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,
                                   Phase_Type.Phase_selection_PPDE_2_0,
                                   MsgType.Proprietary_MSG,
                                   ConstantsHelper.Protocol6);

                if (qiphasectrl != null)
                {                   

                    // Checks the regulated voltage in the phase messages against 5.5 with 5 passed
                    // as given, then records the result. Only a PASS here lets grading continue;
                    // on any other outcome the remaining nineteen sub-results are never added.
                    ObjComm.objhelper.validateVR(lqitestResult, qiphasectrl.qIMsgs, 5.5, 5, true);
                    qITest.AddTest(lqitestResult);

                    if (lqitestResult.TestResult == TestResult.PASS)
                    {

                        // Looks only for an exact 250 mA assertion in normal mode. Unlike the 500
                        // mA and 1300 mA steps there is no tolerance-band fallback, so without an
                        // exact match the whole sequence stops with this step as NA.
                        var asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 
                            ConstantsHelper.PR_Load_005d_250mA, EloadMode.eNormal);
                        if (asr250mA != null)
                        {

                            // The start time of this step becomes the lower bound of the first
                            // control-error window below.
                            lqitestResult1.UpdateTestResult(TestResult.PASS);
                            lqitestResult1.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(lqitestResult1, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(lqitestResult1);

                            // Tries the exact 500 mA assertion first, then any reading between the
                            // constants named for 490 mA and 510 mA. Every later check sits inside
                            // this branch.
                            var asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, ConstantsHelper.PR_Load_006d_500mA, EloadMode.eNormal);
                            if (asr500mA == null)
                                asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, ConstantsHelper.PR_Load_004d_490mA, ConstantsHelper.PR_Load_007d_510mA, EloadMode.eNormal);

                            if (asr500mA != null)
                            {
                                lqitestResult3.UpdateTestResult(TestResult.PASS);
                                lqitestResult3.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(lqitestResult3, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                qITest.AddTest(lqitestResult3);


                                // Counts control-error packets whose start time falls in the
                                // inclusive window from the 250 mA step to the 500 mA step. Only
                                // the count is compared, not whether the packets are adjacent; for
                                // example, 12 matching packets with other packet types between
                                // them still pass.
                                var lstqimsgsBez0x02 = qiphasectrl.qIMsgs.FindAll(x => x.dStartTime >= asr250mA.dStartTime &&
                                                    x.dStartTime <= asr500mA.dStartTime &&
                                                    x.msgType==MsgType.ControlError);
                                // A short window yields NA rather than FAIL, and grading continues
                                // either way.
                                if (lstqimsgsBez0x02.Count >= ConstantsHelper.N_Packets_10N)
                                {
                                    lqitestResult2.UpdateTestResult(TestResult.PASS);
                                    lqitestResult2.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    // Timing is mapped from the first packet's index and start to
                                    // the last packet's stop, so the report spans the whole window
                                    // found.
                                    ModuleHelper.Map_TestResult_Index_Timing(lqitestResult2, lstqimsgsBez0x02.First().GlobalPktIndex, lstqimsgsBez0x02.First().dStartTime, lstqimsgsBez0x02.Last().dStopTime);
                                    qITest.AddTest(lqitestResult2);
                                }
                                else
                                {
                                    lqitestResult2.UpdateTestResult(TestResult.NA);
                                    lqitestResult2.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    qITest.AddTest(lqitestResult2);
                                }



                                // Receives the response to the PP_TX request when that request
                                // exists; it stays null otherwise.
                                QIMsg Req0x280C_ = null;
                                // No start index or time is passed, so this search for a Req_PP_TX
                                // opcode is not bounded by the load steps found above.
                                var propMsg12 = ObjComm.objhelper.GetExpectedQIMessage(
                                qiphasectrl.qIMsgs, MsgType.Proprietary_MSG,
                                 MsgDecodedEnum.Proprietary_Opcode,
                                Proprietary_MSG.Req_PP_TX);

                                if (propMsg12 != null)
                                {
                                    lstqimsgsBez0x02 = null;
                                    // Second window, from the 500 mA step to the PP_TX request,
                                    // both inclusive. If the request starts before the 500 mA
                                    // step, no packet satisfies both bounds, the count is 0 and
                                    // the result is NA.
                                    lstqimsgsBez0x02 = qiphasectrl.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime &&
                                                        x.dStartTime <= propMsg12.dStartTime &&
                                                        x.msgType == MsgType.ControlError);

                                    if (lstqimsgsBez0x02.Count >= ConstantsHelper.N_Packets_10N)
                                    {
                                        lqitestResult4.UpdateTestResult(TestResult.PASS);
                                        lqitestResult4.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PP_TX");
                                        ModuleHelper.Map_TestResult_Index_Timing(lqitestResult4, lstqimsgsBez0x02.First().GlobalPktIndex, lstqimsgsBez0x02.First().dStartTime, lstqimsgsBez0x02.Last().dStopTime);
                                        qITest.AddTest(lqitestResult4);
                                    }
                                    else
                                    {
                                        lqitestResult4.UpdateTestResult(TestResult.NA);
                                        lqitestResult4.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PP_TX");
                                        qITest.AddTest(lqitestResult4);
                                    }

                                    // Finding the request is enough for this PASS; the
                                    // control-error result above does not gate it.
                                    lqitestResult5.UpdateTestResult(TestResult.PASS);
                                    lqitestResult5.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(propMsg12.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(lqitestResult5, propMsg12.GlobalPktIndex, propMsg12.dStartTime, propMsg12.dStopTime);
                                    qITest.AddTest(lqitestResult5);

                                    // The response is located relative to propMsg12. This code
                                    // sets nothing on lqitestResult6 before adding it, so its
                                    // outcome comes from Verify_PPDE_2_0_Response.
                                    Req0x280C_ = ObjComm.objhelper.GetQImessageResponse_PPDE(qiphasectrl.qIMsgs, MsgType.Proprietary_MSG, propMsg12);
                                    if (Req0x280C_ != null)
                                    {
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(Req0x280C_, Proprietary_MSG.PP_TX, lqitestResult6, false);
                                        qITest.AddTest(lqitestResult6);
                                    }
                                    else
                                    {
                                        lqitestResult6.UpdateTestDesc("Response message for Request_PPTX was not found.");
                                        lqitestResult6.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(lqitestResult6);
                                    }
                                }
                                else
                                {
                                    // A missing PP_TX request does not stop grading.
                                    // lqitestResult4 and lqitestResult6 are then never added, and
                                    // the PP_ID search below still runs.
                                    lqitestResult5.UpdateTestResult(TestResult.NA);
                                    lqitestResult5.UpdateTestDesc("Tester failed to Request_PP_TX packet, verify the setup and rerun.");
                                    qITest.AddTest(lqitestResult5);
                                }





                                QIMsg Req0x2801_ = null;
                                // Everything from here to the end depends on finding a Req_PP_ID
                                // request. Without it, only lqitestResult8 is added as NA, and the
                                // authentication, PP_SET and voltage checks are skipped.
                                var propMsg13 = ObjComm.objhelper.GetExpectedQIMessage(
                                qiphasectrl.qIMsgs, MsgType.Proprietary_MSG,
                                MsgDecodedEnum.Proprietary_Opcode,
                                 Proprietary_MSG.Req_PP_ID);
                                if (propMsg13 != null)
                                {
                                    lstqimsgsBez0x02 = null;
                                    // This window covers control-error packets between the PP_TX
                                    // request (or the 500 mA load when that request is missing)
                                    // and the PP_ID request, both edges inclusive.
                                    lstqimsgsBez0x02 = qiphasectrl.qIMsgs.FindAll(x => x.dStartTime >= (propMsg12 != null ? propMsg12.dStartTime : asr500mA.dStartTime) &&
                                                        x.dStartTime <= propMsg13.dStartTime &&
                                                        x.msgType == MsgType.ControlError);
                                    // As with the earlier windows, fewer matching packets than
                                    // N_Packets_10N gives NA and grading carries on.
                                    if (lstqimsgsBez0x02.Count >= ConstantsHelper.N_Packets_10N)
                                    {
                                        lqitestResult7.UpdateTestResult(TestResult.PASS);
                                        lqitestResult7.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(lqitestResult7, lstqimsgsBez0x02.First().GlobalPktIndex, lstqimsgsBez0x02.First().dStartTime, lstqimsgsBez0x02.Last().dStopTime);
                                        qITest.AddTest(lqitestResult7);
                                    }
                                    else
                                    {
                                        lqitestResult7.UpdateTestResult(TestResult.NA);
                                        lqitestResult7.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(lqitestResult7);
                                    }

                                    // The PP_ID request passes on presence alone, independent of
                                    // the window result just recorded.
                                    lqitestResult8.UpdateTestResult(TestResult.PASS);
                                    lqitestResult8.UpdateTestDesc("Tester sent Request_PP_ID at " + ModuleHelper.FormatTime(propMsg13.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(lqitestResult8, propMsg13.GlobalPktIndex, propMsg13.dStartTime, propMsg13.dStopTime);
                                    qITest.AddTest(lqitestResult8);


                                    // The PP_ID response is looked up the same way as the PP_TX
                                    // response, and its outcome is again left to
                                    // Verify_PPDE_2_0_Response.
                                    Req0x2801_ = ObjComm.objhelper.GetQImessageResponse_PPDE(qiphasectrl.qIMsgs, MsgType.Proprietary_MSG, propMsg13);

                                    if (Req0x2801_ != null)
                                    {

                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(Req0x2801_, Proprietary_MSG.PP_ID, lqitestResult9, false);
                                        qITest.AddTest(lqitestResult9);


                                    }
                                    else
                                    {
                                        lqitestResult9.UpdateTestDesc("Response message for Request_PPID was not found.");
                                        lqitestResult9.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(lqitestResult9);
                                    }

                                    // The KEY_RESP message is searched in the stream server's
                                    // AuthMsgList rather than in the phase capture. A fresh
                                    // QITestResult receives whatever ValidateAuthExpectedMsgs
                                    // records, so none of that reaches qITest.
                                    var qiauthseq = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList,
                                        AuthenticationMsgType.KEY_RESP);

                                   


                                    if (qiauthseq != null)
                                    {
                                        // The CertificateEngine check runs over the Signature,
                                        // Nonce3to126 and ChipCert elements of the key response.
                                        // An empty element list counts as FAIL, while a missing
                                        // key response counts as NA.
                                        CertificateEngine ceng = new CertificateEngine();
                                        if (qiauthseq.msgElements.Count > 0)
                                        {
                                            // If GetMsgElement returns null for any of the three
                                            // elements, reading PayloadBytes throws and the catch
                                            // below ends grading.
                                            if (ceng.VerifyQuavilorChipSignature(
                                                qiauthseq.msgElements.GetMsgElement(MsgDecodedEnum.Signature).PayloadBytes,
                                                qiauthseq.msgElements.GetMsgElement(MsgDecodedEnum.Nonce3to126).PayloadBytes,
                                                qiauthseq.msgElements.GetMsgElement(MsgDecodedEnum.ChipCert).PayloadBytes))
                                            {
                                                lqitestResult11.UpdateTestResult(TestResult.PASS);
                                                // Timing is mapped to the first message of the
                                                // authentication sequence only.
                                                ModuleHelper.Map_TestResult_Index_Timing(lqitestResult11, qiauthseq.QiMsgs.First().GlobalPktIndex, qiauthseq.QiMsgs.First().dStartTime, qiauthseq.QiMsgs.First().dStopTime);
                                                lqitestResult11.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                qITest.AddTest(lqitestResult11);
                                            }
                                            else
                                            {
                                                lqitestResult11.UpdateTestResult(TestResult.FAIL);
                                                lqitestResult11.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                qITest.AddTest(lqitestResult11);
                                            }
                                        }
                                        else
                                        {
                                            lqitestResult11.UpdateTestResult(TestResult.FAIL);
                                            lqitestResult11.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(lqitestResult11);
                                        }
                                    }
                                    else
                                    {
                                        lqitestResult11.UpdateTestResult(TestResult.NA);
                                        lqitestResult11.UpdateTestDesc("Key Response is not found in protocol, Verify setup and rerun.");
                                        qITest.AddTest(lqitestResult11);

                                    }


                                    // The Authentication step is graded from the first firmware
                                    // assertion whose AuthPktType is eTimeout. The type test in
                                    // the if repeats the Find predicate, so AuthStat alone decides
                                    // between PASS and FAIL.
                                    AssersionMsg asr_T10 = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.eTimeout);
                                    if (asr_T10 != null)
                                    {
                                        if (asr_T10.AuthPktType == Auth_Pkt_Type.eTimeout && asr_T10.AuthStat == Auth_Status.eSucceeded)
                                        {
                                            // This result is added after the chip-signature
                                            // result, although it was created before it.
                                            lqitestResult10.UpdateTestResult(TestResult.PASS);
                                            ModuleHelper.Map_TestResult_Index_Timing(lqitestResult10, asr_T10.GlobalPktIndex, asr_T10.dStartTime, asr_T10.dStopTime);
                                            lqitestResult10.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                            qITest.AddTest(lqitestResult10);
                                        }
                                        else
                                        {
                                            lqitestResult10.UpdateTestResult(TestResult.FAIL);
                                            lqitestResult10.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(lqitestResult10);
                                        }
                                    }
                                    else
                                    {
                                        lqitestResult10.UpdateTestResult(TestResult.NA);
                                        lqitestResult10.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                        qITest.AddTest(lqitestResult10);
                                    }


                                    // Holds the PP_SET response; its iMsgInd later bounds the
                                    // search for the second PP_SET request.
                                    QIMsg Req0x280C = null;
                                    // Takes the first Req_PP_SET in the capture. A later one is
                                    // located further down with GetExpectedLastQIMessage; neither
                                    // call passes a payload value, so the two are told apart by
                                    // position.
                                    QIMsg Req0x2806_87 = ObjComm.objhelper.GetExpectedQIMessage(qiphasectrl.qIMsgs,
                                        MsgType.Proprietary_MSG,
                                        MsgDecodedEnum.Proprietary_Opcode,
                                        Proprietary_MSG.Req_PP_SET);

                                    if (Req0x2806_87 != null)
                                    {
                                        lqitestResult12.UpdateTestResult(TestResult.PASS);
                                        ModuleHelper.Map_TestResult_Index_Timing(lqitestResult12, Req0x2806_87.GlobalPktIndex, Req0x2806_87.dStartTime, Req0x2806_87.dStopTime);
                                        // This timestamp is formatted with Units.SEC, unlike the
                                        // load-step descriptions.
                                        lqitestResult12.UpdateTestDesc("Tester sent Request_PP_SET message at " + ModuleHelper.FormatTime(Req0x2806_87.dStartTime, Units.SEC));
                                        qITest.AddTest(lqitestResult12);

                                        Req0x280C = ObjComm.objhelper.GetQImessageResponse_PPDE(qiphasectrl.qIMsgs,
                                                                MsgType.Proprietary_MSG,
                                                            Req0x2806_87);
                                        if (Req0x280C != null)
                                        {
                                            // From here on every step needs this response, because
                                            // both the voltage checks and the second request
                                            // search depend on Req0x280C.
                                            ObjComm.objhelper.Verify_PPDE_2_0_Response(Req0x280C, Proprietary_MSG.PP_SET, lqitestResult13, false);
                                            qITest.AddTest(lqitestResult13);

                                            // Finds the first rectifier-voltage assertion whose
                                            // MsgDesc contains the text 11000. This is a substring
                                            // test on the description, and it is not limited to
                                            // messages after the PP_SET response.
                                            int voltageInmv = 11000;
                                            var msg11V = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == MsgType.Rectifier_Voltage &&
                                                                       x.MsgDesc.Contains(voltageInmv.ToString()));
                                            if (msg11V != null)
                                            {
                                                // Averages real-time data selected by the first
                                                // argument 2, starting 0.100 s after the assertion's
                                                // start, with 2.000 passed as the span argument. The
                                                // minimum and maximum come back but are not used.
                                                double avgv = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg11V.dStartTime + 0.100, 2.000, out double dmin, out double dmax);
                                                // The limits are 11 V ±5%: 11 × 0.95 = 10.45 and 11
                                                // × 1.05 = 11.55, both inclusive. For example, 10.50
                                                // passes and 11.60 fails.
                                                if (avgv >= 10.45
                                                    && avgv <= 11.55)
                                                    lqitestResult14.UpdateTestResult(TestResult.PASS);
                                                else
                                                    lqitestResult14.UpdateTestResult(TestResult.FAIL);

                                                // This result gets a description but no index or
                                                // timing mapping.
                                                lqitestResult14.UpdateTestDesc($"Measured TPR regulated voltage is: {ModuleHelper.FormatVolt(avgv, Units.VOLT)} Limit[10.45V ~ 11.55V], measured at: {ModuleHelper.FormatTime(msg11V.dStartTime)}");
                                                qITest.AddTest(lqitestResult14);







                                                // Tries an exact 1300 mA assertion first, then any
                                                // reading between the constants named for 1274 mA
                                                // and 1326 mA. That is 1300 mA minus and plus 26 mA,
                                                // i.e. ±2%.
                                                var asr1300mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, ConstantsHelper.PR_Load_008d_1300mA, EloadMode.eNormal);
                                                if (asr1300mA == null)
                                                    asr1300mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, ConstantsHelper.PR_Load_009d_1274mA, ConstantsHelper.PR_Load_010d_1326mA, EloadMode.eNormal);

                                                // The 1300 mA result does not gate what follows; the
                                                // return to 500 mA is searched either way.
                                                if (asr1300mA != null)
                                                {

                                                    lqitestResult15.UpdateTestResult(TestResult.PASS);
                                                    lqitestResult15.UpdateTestDesc("Tester applied 1300mA load current at " + ModuleHelper.FormatTime(asr1300mA.dStartTime));
                                                    ModuleHelper.Map_TestResult_Index_Timing(lqitestResult15, asr1300mA.GlobalPktIndex, asr1300mA.dStartTime, asr1300mA.dStopTime);
                                                    qITest.AddTest(lqitestResult15);
                                                }
                                                else
                                                {
                                                    lqitestResult15.UpdateTestResult(TestResult.NA);
                                                    lqitestResult15.UpdateTestDesc("Tester failed to apply 1300mA load current, verify the setup and rerun.");
                                                    qITest.AddTest(lqitestResult15);
                                                }

                                                // The arguments -1 and 1 are passed only on this
                                                // second 500 mA search; the fallback band search
                                                // that follows gets no such arguments.
                                                var asr500mA1 = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, ConstantsHelper.PR_Load_006d_500mA, EloadMode.eNormal, -1, 1);
                                                if (asr500mA1 == null)
                                                    asr500mA1 = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, ConstantsHelper.PR_Load_004d_490mA, ConstantsHelper.PR_Load_007d_510mA, EloadMode.eNormal);

                                                if (asr500mA1 != null)
                                                {

                                                    lstqimsgsBez0x02 = new List<QIMsg>();
                                                    // The window runs from the 11 V assertion to this
                                                    // 500 mA step, inclusive. msg11V is non-null here
                                                    // because this code sits inside its null check.
                                                    lstqimsgsBez0x02 = qiphasectrl.qIMsgs.FindAll(x => x.dStartTime >= msg11V.dStartTime &&
                                                                        x.dStartTime <= asr500mA1.dStartTime &&
                                                                        x.msgType == MsgType.ControlError);
                                                    if (lstqimsgsBez0x02.Count >= ConstantsHelper.N_Packets_10N)
                                                    {
                                                        lqitestResult16.UpdateTestResult(TestResult.PASS);
                                                        lqitestResult16.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                                        ModuleHelper.Map_TestResult_Index_Timing(lqitestResult16, lstqimsgsBez0x02.First().GlobalPktIndex, lstqimsgsBez0x02.First().dStartTime, lstqimsgsBez0x02.Last().dStopTime);
                                                        qITest.AddTest(lqitestResult16);
                                                    }
                                                    else
                                                    {
                                                        lqitestResult16.UpdateTestResult(TestResult.NA);
                                                        lqitestResult16.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                                        qITest.AddTest(lqitestResult16);
                                                    }


                                                    // Unlike the other load steps, this result gets no
                                                    // index or timing mapping.
                                                    lqitestResult17.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA1.dStartTime));
                                                    lqitestResult17.UpdateTestResult(TestResult.PASS);
                                                    qITest.AddTest(lqitestResult17);


                                                    // The PP_SET response's iMsgInd is passed as the
                                                    // last argument to find the last matching request.
                                                    // Req0x280C is non-null here because this branch
                                                    // sits inside its null check.
                                                    var Req0x2806_05 = ObjComm.objhelper.GetExpectedLastQIMessage(qiphasectrl.qIMsgs,
                                                        MsgType.Proprietary_MSG,
                                                        MsgDecodedEnum.Proprietary_Opcode,
                                                        Proprietary_MSG.Req_PP_SET,
                                                        Req0x280C.iMsgInd);
                                                    if (Req0x2806_05 != null)
                                                    {

                                                        lqitestResult18.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(lqitestResult18, Req0x2806_05.GlobalPktIndex, Req0x2806_05.dStartTime, Req0x2806_05.dStopTime);
                                                        lqitestResult18.UpdateTestDesc("Tester Initiated Request_PP_SET with(0x28 0x06 0x05) at " + ModuleHelper.FormatTime(Req0x2806_05.dStartTime, Units.SEC));
                                                        qITest.AddTest(lqitestResult18);

                                                        // Reusing voltageInmv is harmless: the earlier Find
                                                        // has already run, so the new value 5500 affects
                                                        // only the search below. That search is limited to
                                                        // assertions whose iMsgInd follows the second PP_SET
                                                        // request.
                                                        voltageInmv = 5500;
                                                        var msg5V = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == MsgType.Rectifier_Voltage &&
                                                            x.MsgDesc.Contains(voltageInmv.ToString()) && x.iMsgInd > Req0x2806_05.iMsgInd);
                                                        if (msg5V != null)
                                                        {
                                                            // Averaged the same way as the 11 V reading, with
                                                            // the minimum and maximum discarded.
                                                            var msgV2 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg5V.dStartTime + 0.100, 2.000, out double _, out double _);
                                                            // Passes for averages from 5.22 V to 5.77 V
                                                            // inclusive; for example, 5.50 passes and 5.80
                                                            // fails.
                                                            if (msgV2 >= 5.22
                                                                && msgV2 <= 5.77)
                                                                lqitestResult19.UpdateTestResult(TestResult.PASS);
                                                            else
                                                                lqitestResult19.UpdateTestResult(TestResult.FAIL);

                                                            ModuleHelper.Map_TestResult_Index_Timing(lqitestResult19, msg5V.GlobalPktIndex, msg5V.dStartTime, msg5V.dStopTime);
                                                            lqitestResult19.UpdateTestDesc($"Measured TPR regulated voltage is: {ModuleHelper.FormatVolt(msgV2, Units.VOLT)} Limit[5.2V ~ 5.7V], measured at: {ModuleHelper.FormatTime(msg5V.dStartTime)}");
                                                        }

                                                        else{
                                                            // NA when no 5500 assertion follows the second
                                                            // PP_SET request.
                                                            lqitestResult19.UpdateTestResult(TestResult.NA);
                                                            lqitestResult19.UpdateTestDesc("TPR voltage is not regulated to 5V, verify the setup and rerun.");
                                                        }


                                                        // lqitestResult19 is added once here for both
                                                        // outcomes, whereas the sibling branches each add
                                                        // their own result.
                                                        qITest.AddTest(lqitestResult19);
                                                    }
                                                    else
                                                    {

                                                        // Without the second request, neither the 5.5 V
                                                        // check nor its result is recorded.
                                                        lqitestResult18.UpdateTestResult(TestResult.NA);
                                                        lqitestResult18.UpdateTestDesc("Tester failed to send Request_PP_SET with(0x28 0x06 0x05).");
                                                        qITest.AddTest(lqitestResult18);
                                                    }

                                                }
                                                else
                                                {
                                                    // Without the return to 500 mA, the last
                                                    // control-error window, the second PP_SET and the
                                                    // 5.5 V checks are all skipped.
                                                    lqitestResult17.UpdateTestDesc("Tester failed to apply 500mA load current, verify the setup and rerun.");
                                                    lqitestResult17.UpdateTestResult(TestResult.NA);
                                                    qITest.AddTest(lqitestResult17);
                                                }
                                            }
                                            else
                                            {
                                                // Without an 11000 assertion, the 1300 mA,
                                                // return-to-500 mA, second PP_SET and 5.5 V checks
                                                // are all skipped.
                                                lqitestResult14.UpdateTestResult(TestResult.NA);
                                                lqitestResult14.UpdateTestDesc("TPR voltage is not regulated to 11V, verify the setup and rerun.");
                                                qITest.AddTest(lqitestResult14);
                                            }
                                        }

                                        else
                                        {
                                            // Without the PP_SET response, nothing after it is
                                            // graded.
                                            lqitestResult13.UpdateTestDesc("Response message PP_SET was not found.");
                                            lqitestResult13.UpdateTestResult(TestResult.NA);
                                            qITest.AddTest(lqitestResult13);
                                        }
                                    }
                                    else
                                    {
                                        // A missing first PP_SET request ends grading after the
                                        // authentication results.
                                        lqitestResult12.UpdateTestDesc("Tester failed to initiate Request_PP_SET.");
                                        lqitestResult12.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(lqitestResult12);
                                    }

                                }
                                else
                                {
                                    lqitestResult8.UpdateTestResult(TestResult.NA);
                                    lqitestResult8.UpdateTestDesc("Tester failed to Request_PP_ID packet, verify the setup and rerun.");
                                    qITest.AddTest(lqitestResult8);
                                }
                            }
                            else
                            {
                                // Without a 500 mA step, every later check is skipped and only the
                                // 250 mA result and this NA are recorded after the voltage check.
                                lqitestResult3.UpdateTestResult(TestResult.NA);
                                lqitestResult3.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(lqitestResult3);
                            }
                        }
                        else
                        {
                            lqitestResult1.UpdateTestResult(TestResult.NA);
                            lqitestResult1.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(lqitestResult1);
                        }
                    }
                }
                else
                {
                    // Reached when no matching phase-control capture exists; only the first
                    // sub-result is added, as NA.
                    lqitestResult.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    lqitestResult.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(lqitestResult);
                }
            }
            catch (Exception ex)
            {
                // Logs under the test id with the text ValidateTest; results added before the
                // throw stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeAlways, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Builds the status set used while waiting for the capture: two packet kinds, each with an
        /// operator message for seen and not yet seen. The proprietary element carries the count
        /// argument 2, and the StatusMessage is built with 2 as well.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lststatusMsgs1 = new List<StatusMessageElement>();
            // Control-error packets are listed first; their message treats their arrival as
            // established communication.
            var MSGStat2 = new StatusMessageElement(MsgType.ControlError, false);
            MSGStat2.strReceivedExpData = "Tester established communication with BSUT.";
            MSGStat2.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
            lststatusMsgs1.Add(MSGStat2);

            // Proprietary packets are listed second, and their texts refer to the 0x28 packet as
            // given.
            var MSGStat1 = new StatusMessageElement(MsgType.Proprietary_MSG, false, 2);
            MSGStat1.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            MSGStat1.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            lststatusMsgs1.Add(MSGStat1);

            return new StatusMessage(lststatusMsgs1, 2);
        }
    }
}
