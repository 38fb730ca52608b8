/*
 * Runs one compliance case that checks the tester's authentication sequence and the ADC start and
 * end values in its key request, then grades the capture it produced. ExecuteTestcase drives the
 * tester through a coil apply and remove sequence, waits for control error traffic described by
 * AddStatusMsgs, and stores the captured messages as a QIvalidationhelper. ValidateTest hands the
 * first stored helper to ValidateTest1, which walks a fixed chain: regulated voltage, 250 mA and
 * 500 mA load steps, control error counts between proprietary requests, the PPTX and PPID
 * exchanges, and the key and final authentication messages. Each check becomes a child
 * QITestResult added to the case result, and a missing earlier step keeps the later ones from
 * being added. ExecuteTestcase must run before ValidateTest, and testCase must be set before
 * either.
 */
using System;
using System.Collections.Generic;

using AppFrameWork;
using TeldeVio;
using System.Linq;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QuavilorPPDEV2_0.AuthenticationSequenceCheck
{
    /// <summary>
    /// The three members below are the only state shared between execution and validation: the
    /// tester object, the case details and the list of captured helpers.
    /// </summary>
    public class TD_10_4_ADC_Data_Packets_Check_PP_TC_AUTH_ADC : iTestCase
    {
        /// <summary>
        /// Every capture, helper lookup and the stream server's AuthMsgList used during validation
        /// are reached through this one tester object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// The caller must assign this before ExecuteTestcase or ValidateTest, because both read
        /// its TestId and TestResultObject without a null check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run and ValidateTest reads only index 0,
        /// so a second run on the same instance appends a helper that validation never looks at.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        { get { return _qivalidation; } set { _qivalidation = value; } }

        #region Constructor
        /// <summary>
        /// The helper list starts empty, so ValidateTest reports Fail_Acquisition when
        /// ExecuteTestcase did not capture anything.
        /// </summary>
        public TD_10_4_ADC_Data_Packets_Check_PP_TC_AUTH_ADC()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Execute
        /// <summary>
        /// Captures the data that ValidateTest grades; the pass or fail outcome is not decided here
        /// but later from the stored helper.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Start_Service and Stop_Service are keyed by the same TestId string and run whether
            // or not the case is selected, so the service is always paired even for a skipped
            // case.
            m_ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The case is started on the user transmitter coil with power profile set 0; TX1
                // is then applied and the user coil removed after WaitFor(500), which is the
                // stimulus order the capture below depends on.
                m_ObjComm.startTestCaseQuavilorPpdeV20(8, CoilType.TX_USER, SectionID_PPDE_2_0.PP_SET_0, true, true, true);
                m_ObjComm.Pol_UserInteractions(TestAction.APPLY, CoilType.TX1, true, true);
                m_ObjComm.WaitFor(500);
                m_ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.TX_USER, true, true);
                // Blocks until the tester reports the messages it needs or the five-minute delay
                // from QITimingParameters ends; the status description from AddStatusMsgs supplies
                // the operator text shown while waiting.
                m_ObjComm.waitforvalidMsgs(60, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Getupdatedmsgs is read only after the wait returns, so the helper holds
                // everything captured up to that point; ValidateTest1 later reads its
                // QIPhaseControl and FWassersionMsgs.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_USER));
            }
            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }
        #endregion

        #region Validate 
        /// <summary>
        /// Grades the first captured helper, or marks the case as not acquired when nothing was
        /// captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (qIvalidationhelpers.Count > 0)
            {
                // Only the first helper is graded; ValidateTest1 adds its child steps to the same
                // TestResultObject that is passed in.
                bRetVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Once the child steps are in place, the object's own TestResult is written back
                // through UpdateTestResult so the recorded case result reflects them.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                // An empty list means ExecuteTestcase skipped capture because the case was not
                // selected, or validation ran without a prior execution.
                testCase.TestResultObject.UpdateTestResult(TestResult.Fail_Acquisition);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return bRetVal;
        }
        #endregion

        #region Validate1
        /// <summary>
        /// Checks run as one nested chain in capture order; each failure branch adds only its own
        /// step, so later steps are absent from the report rather than failed. The returned flag
        /// stays false on every path, and the outcome is carried only by the child results added to
        /// qITest.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                // All step objects are built up front with their names and order numbers; a step
                // whose branch is never reached is simply never added to qITest.
                QITestResult ValidateVrList = new QITestResult("TD_10_4 : Regulate to 5.5V", 1);
                QITestResult Step1_Tx_250mA = new QITestResult("TD_10_4 : Switch load current to 250mA", 16);

                QITestResult Step1_Tx_250mA1 = new QITestResult("TD_10_4 : Verify 10 consequent control error packets between Load", 17);

                QITestResult Step2_Tx_500mA = new QITestResult("TD_10_4 : Switch load current to 500mA", 2);
                QITestResult Step2_Tx_500mA1 = new QITestResult("TD_10_4 : Verify 10 consequent control error packets", 3);

                QITestResult Step3_Tx_500mA = new QITestResult("TD_10_4 : Verify Request_PPTX(0x28 0x0C 0x00)", 4);
                QITestResult Step3_Tx_500mA1 = new QITestResult("TD_10_4 : Verify PPTX(0x02 0x01)", 5);

                QITestResult Step4_Tx_500mA = new QITestResult("TD_10_4 : Verify 10 consequent control error packets", 6);

                QITestResult Step5_Tx_500mA = new QITestResult("TD_10_4 : Verify Request_PPID(0x28 0x01 0x00)", 7);
                QITestResult Step5_Tx_500mA1 = new QITestResult("TD_10_4 : Verify PPID(0x01 0xB0)", 8);

                QITestResult Step6_Tx_500mA = new QITestResult("TD_10_4 : Verify Key Request", 9);
                QITestResult Step6_Tx_500mA1 = new QITestResult("TD_10_4 : Verify Key Response", 10);

                QITestResult Step7_Tx_500mA = new QITestResult("TD_10_4 : Verify Final Authentication Request", 11);
                QITestResult Step7_Tx_500mA1 = new QITestResult("TD_10_4 : Verify Final Authentication Response", 12);
                QITestResult Step7_Tx_500mA2 = new QITestResult("TD_10_4 : Verify Signature is valid in the Response", 13);

                QITestResult Step8_Tx_500mA = new QITestResult("TD_10_4 : Verify ADC/start Packet", 14);
                QITestResult Step8_Tx_500mA1 = new QITestResult("TD_10_4 : Verify ADC/End Packet", 15);
                QITestResult ValidateChipSignature = new QITestResult("TD_10_4 : Verify Chip Signature", 16);

                // Finds the cable detection phase that holds the proprietary request the failure
                // text below calls Request_PPSET; every later window and packet search works on
                // this phase's qIMsgs.
                var priorqiphase = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.CABLE_DETECTION_3, MsgType.Proprietary_0x28, 6, MsgDecodedEnum.ANALOG_PING_LENGTH, false);
                if (priorqiphase != null)
                {
                    // Checks the voltage reported in that phase against the 5.5 V named in the
                    // step and writes the outcome into ValidateVrList.
                    m_ObjComm.objhelper.validateVR(ValidateVrList, priorqiphase.qIMsgs, 5.5, 5, true);
                    qITest.AddTest(ValidateVrList);
                    // Only a passing voltage check lets the rest run; on failure ValidateVrList is
                    // the only child step reported.
                    if (ValidateVrList.TestResult == TestResult.PASS)
                    {
                        // The 250 mA step is matched only by an exact value in the firmware
                        // assertion messages, with no tolerance range.
                        var Prop250mA = m_ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250);
                        if (Prop250mA != null)
                        {
                            Step1_Tx_250mA.UpdateTestResult(TestResult.PASS);
                            Step1_Tx_250mA.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(Prop250mA.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(Step1_Tx_250mA, Prop250mA.GlobalPktIndex, Prop250mA.dStartTime, Prop250mA.dStopTime);
                            qITest.AddTest(Step1_Tx_250mA);
                            // For 500 mA an exact match is tried first and a 490 to 510 mA range
                            // is the fallback, so for example a logged 498 mA still counts as the
                            // 500 mA step.
                            var Prop500mA = m_ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500);
                            if (Prop500mA == null)
                                Prop500mA = m_ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510);
                            if (Prop500mA != null)
                            {
                                Step2_Tx_500mA.UpdateTestResult(TestResult.PASS);
                                
                                Step2_Tx_500mA.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(Prop500mA.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(Step2_Tx_500mA, Prop500mA.GlobalPktIndex, Prop500mA.dStartTime, Prop500mA.dStopTime);
                                qITest.AddTest(Step2_Tx_500mA);
                                // Both bounds of the time window are inclusive, and only
                                // Proprietary_0x68 packets inside it are counted.
                                var msgs = priorqiphase.qIMsgs.FindAll(x => x.dStartTime >= Prop250mA.dStartTime && x.dStartTime <= Prop500mA.dStartTime
                                && x.msgType == MsgType.Proprietary_0x68);
                                // Only the number of matches in the window is tested; with 12
                                // matches the step passes and its span runs from the first to the
                                // last match in list order, and First and Last cannot fail because
                                // at least ten exist.
                                if (msgs.Count >= 10)
                                {
                                    Step1_Tx_250mA1.UpdateTestResult(TestResult.PASS);
                                    Step1_Tx_250mA1.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    ModuleHelper.Map_TestResult_Index_Timing(Step1_Tx_250mA1, msgs.First().GlobalPktIndex, msgs.First().dStartTime, msgs.Last().dStopTime);
                                    qITest.AddTest(Step1_Tx_250mA1);
                                }
                                else
                                {
                                    Step1_Tx_250mA1.UpdateTestResult(TestResult.Fail_Acquisition);
                                    Step1_Tx_250mA1.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    qITest.AddTest(Step1_Tx_250mA1);
                                }

                                // Declared outside the PPTX branch but assigned and used only
                                // inside it.
                                QIMsg PropResponse = null; ;
                                // Looks up the Request_PPTX packet in the same phase; the PPID
                                // lookup further down uses the same call with 1d in place of 12d.
                                var PropPPTX = m_ObjComm.objhelper.GetExpectedQIMessage(priorqiphase.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.ANALOG_PING_LENGTH, 12d);
                                if (PropPPTX != null)
                                {
                                    // The window runs from the 500 mA load step to the
                                    // Request_PPTX packet, again with inclusive bounds on start
                                    // times.
                                    var controlerrors = priorqiphase.qIMsgs.FindAll(x => x.dStartTime >= Prop500mA.dStartTime && x.dStartTime <= PropPPTX.dStartTime
                               && x.msgType == MsgType.Proprietary_0x68);
                                    if (controlerrors.Count >= 10)
                                    {
                                        Step2_Tx_500mA1.UpdateTestResult(TestResult.PASS);
                                        Step2_Tx_500mA1.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PPTX");
                                        ModuleHelper.Map_TestResult_Index_Timing(Step2_Tx_500mA1, controlerrors.First().GlobalPktIndex, controlerrors.First().dStartTime, controlerrors.Last().dStopTime);
                                        qITest.AddTest(Step2_Tx_500mA1);
                                    }
                                    else
                                    {
                                        Step2_Tx_500mA1.UpdateTestResult(TestResult.Fail_Acquisition);
                                        Step2_Tx_500mA1.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PPTX");
                                        qITest.AddTest(Step2_Tx_500mA1);
                                    }

                                    // The request step passes as soon as the packet is found,
                                    // independent of the control error count above and of the
                                    // response checked next.
                                    Step3_Tx_500mA.UpdateTestResult(TestResult.PASS);
                                    Step3_Tx_500mA.UpdateTestDesc("Tester sent Request_PPTX at " + ModuleHelper.FormatTime(PropPPTX.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(Step3_Tx_500mA, PropPPTX.GlobalPktIndex, PropPPTX.dStartTime, PropPPTX.dStopTime);
                                    qITest.AddTest(Step3_Tx_500mA);

                                    // The response is searched relative to the request packet, so
                                    // it depends on PropPPTX having been found.
                                    PropResponse = m_ObjComm.objhelper.GetQImessageResponse_PPDE(priorqiphase.qIMsgs, MsgType.Proprietary_0x28, PropPPTX);
                                    if (PropResponse != null)
                                    {
                                        // Verify_PPDE_2_0_Response writes the result into
                                        // Step3_Tx_500mA1 against the SPEC_PROPRIETARY_FF02 type,
                                        // and the step is added only afterwards.
                                        m_ObjComm.objhelper.Verify_PPDE_2_0_Response(PropResponse, MsgType.SPEC_PROPRIETARY_FF02, Step3_Tx_500mA1, false);
                                        qITest.AddTest(Step3_Tx_500mA1);
                                    }
                                    else
                                    {
                                        Step3_Tx_500mA1.UpdateTestDesc("Response message for Request_PPTX was not found.");
                                        Step3_Tx_500mA1.UpdateTestResult(TestResult.Fail_Acquisition);
                                        qITest.AddTest(Step3_Tx_500mA1);
                                    }
                                }
                                else
                                {
                                    // Without a PPTX request neither the 500 mA control error step
                                    // nor the PPTX response step is added; the PPID part below
                                    // still runs on its own.
                                    Step3_Tx_500mA.UpdateTestResult(TestResult.Fail_Acquisition);
                                    Step3_Tx_500mA.UpdateTestDesc("Tester failed to send Request_PPTX packet, verify the setup and rerun.");
                                    qITest.AddTest(Step3_Tx_500mA);
                                }
                                QIMsg PropPPID = null;
                                var PropPPID1 = m_ObjComm.objhelper.GetExpectedQIMessage(priorqiphase.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.ANALOG_PING_LENGTH, 1d);
                                if (PropPPID1 != null)
                                {
                                    // The window starts at PropPPTX. When PPTX is missing no
                                    // packet matches, so this step is reported as not acquired.
                                    var controlerrors = priorqiphase.qIMsgs.FindAll(x => PropPPTX != null && x.dStartTime >= PropPPTX.dStartTime && x.dStartTime <= PropPPID1.dStartTime
                              && x.msgType == MsgType.Proprietary_0x68);

                                    if (controlerrors.Count >= 10)
                                    {
                                        Step4_Tx_500mA.UpdateTestResult(TestResult.PASS);
                                        Step4_Tx_500mA.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(Step4_Tx_500mA, controlerrors.First().GlobalPktIndex, controlerrors.First().dStartTime, controlerrors.Last().dStopTime);
                                        qITest.AddTest(Step4_Tx_500mA);
                                    }
                                    else
                                    {
                                        Step4_Tx_500mA.UpdateTestResult(TestResult.Fail_Acquisition);
                                        Step4_Tx_500mA.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(Step4_Tx_500mA);
                                    }

                                    // As with PPTX, the request step passes once the packet is
                                    // found, whatever the control error count above was.
                                    Step5_Tx_500mA.UpdateTestResult(TestResult.PASS);
                                    Step5_Tx_500mA.UpdateTestDesc("Tester sent Request_PPID at " + ModuleHelper.FormatTime(PropPPID1.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(Step5_Tx_500mA, PropPPID1.GlobalPktIndex, PropPPID1.dStartTime, PropPPID1.dStopTime);
                                    qITest.AddTest(Step5_Tx_500mA);

                                    // Every authentication check below sits inside this branch, so
                                    // a missing PPID response removes all of them from the report.
                                    PropPPID = m_ObjComm.objhelper.GetQImessageResponse_PPDE(priorqiphase.qIMsgs, MsgType.Proprietary_0x28, PropPPID1);
                                    if (PropPPID != null)
                                    {
                                        // The PPID response is checked against the
                                        // Power_Profile_Definition_Response type and the result
                                        // lands in Step5_Tx_500mA1.
                                        m_ObjComm.objhelper.Verify_PPDE_2_0_Response(PropPPID, MsgType.Power_Profile_Definition_Response, Step5_Tx_500mA1, false);
                                        qITest.AddTest(Step5_Tx_500mA1);

                                        // The key request comes from the stream server's
                                        // AuthMsgList rather than from the phase messages; the
                                        // helper writes its outcome into Step6_Tx_500mA, which is
                                        // added on both branches.
                                        var KeyReq = m_ObjComm.objhelper.ValidateAuthExpectedMsgs(Step6_Tx_500mA, m_ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AuthReq, 0);
                                        if (KeyReq != null)
                                        {
                                            qITest.AddTest(Step6_Tx_500mA);

                                            // List.Find returns the first match in list order, so
                                            // when several END packets come before the key
                                            // request's first message, the earliest one listed is
                                            // used.
                                            var KeyPkt = priorqiphase.qIMsgs.Find(x => x.msgType == MsgType.END && x.iMsgInd < KeyReq.QiMsgs[0].iMsgInd);
                                            if (KeyPkt != null)
                                            {
                                                // Guards the read of index 1; a packet with zero or
                                                // one byte is reported as not acquired instead of
                                                // throwing.
                                                if (KeyPkt.PktByteList.Count > 1)
                                                {
                                                    // For example, a byte list whose second entry is
                                                    // 0x08 passes; any other value in that position
                                                    // fails, and in both cases the packet's timing is
                                                    // mapped.
                                                    if (KeyPkt.PktByteList[1] == 8)
                                                    {
                                                        Step8_Tx_500mA.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(Step8_Tx_500mA, KeyPkt.GlobalPktIndex, KeyPkt.dStartTime, KeyPkt.dStopTime);
                                                        Step8_Tx_500mA.UpdateTestDesc("ADC/start in Key request contains 0x08");
                                                        qITest.AddTest(Step8_Tx_500mA);
                                                    }
                                                    else
                                                    {
                                                        Step8_Tx_500mA.UpdateTestResult(TestResult.FAIL);
                                                        ModuleHelper.Map_TestResult_Index_Timing(Step8_Tx_500mA, KeyPkt.GlobalPktIndex, KeyPkt.dStartTime, KeyPkt.dStopTime);
                                                        Step8_Tx_500mA.UpdateTestDesc("ADC/start in Key request not set to 0x08");
                                                        qITest.AddTest(Step8_Tx_500mA);
                                                    }
                                                }
                                                else
                                                {
                                                    Step8_Tx_500mA.UpdateTestResult(TestResult.Fail_Acquisition);
                                                    Step8_Tx_500mA.UpdateTestDesc("ADC/start in Key request not found, Verify setup and rerun");
                                                    qITest.AddTest(Step8_Tx_500mA);
                                                }
                                            }
                                            else
                                            {
                                                Step8_Tx_500mA.UpdateTestResult(TestResult.Fail_Acquisition);
                                                Step8_Tx_500mA.UpdateTestDesc("ADC/start in Key request not found, Verify setup and rerun");
                                                qITest.AddTest(Step8_Tx_500mA);
                                            }

                                            // The ADC end value is read from an END message inside
                                            // the key request itself, unlike the start value,
                                            // which comes from the phase messages before it.
                                            var ADCPocketmain = KeyReq.QiMsgs.Find(x => x.msgType == MsgType.END);
                                            if (ADCPocketmain != null)
                                            {
                                                var ADCadc = ADCPocketmain.iMsgElements.GetMsgElement(MsgDecodedEnum.ADC_ENDING_MS);
                                                // A missing ADC_ENDING_MS element fails the step
                                                // just as a nonzero value does.
                                                if (ADCadc != null && ADCadc.ParamValue == 0)
                                                    Step8_Tx_500mA1.UpdateTestResult(TestResult.PASS);
                                                else
                                                    Step8_Tx_500mA1.UpdateTestResult(TestResult.FAIL);
                                                ModuleHelper.Map_TestResult_Index_Timing(Step8_Tx_500mA1, ADCPocketmain.GlobalPktIndex, ADCPocketmain.dStartTime, ADCPocketmain.dStopTime);
                                                // When the element is missing, ADCadc?.ParamValue is
                                                // null and string concatenation turns it into
                                                // nothing, so the description ends right after
                                                // "contains ".
                                                Step8_Tx_500mA1.UpdateTestDesc("ADC/End in Key request contains " + ADCadc?.ParamValue);
                                                qITest.AddTest(Step8_Tx_500mA1);
                                            }
                                            else
                                            {
                                                Step8_Tx_500mA1.UpdateTestResult(TestResult.FAIL);
                                                Step8_Tx_500mA1.UpdateTestDesc("ADC/End is not found in Key request");
                                                qITest.AddTest(Step8_Tx_500mA1);
                                            }
                                            

                                            // Step6_Tx_500mA1 is added before the null check, so
                                            // the key response step is reported even when no
                                            // response was found; the chip signature step is only
                                            // reached when one was.
                                            var KeyRes = m_ObjComm.objhelper.ValidateAuthExpectedMsgs(Step6_Tx_500mA1, m_ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AuthResp, 0, false);
                                            qITest.AddTest(Step6_Tx_500mA1);
                                            if (KeyRes != null)
                                            {
                                                CertificateEngine CertEng = new CertificateEngine();
                                                // All three key elements must be present in the
                                                // response; if any one is missing the chip signature
                                                // step fails without calling the certificate engine.
                                                if (KeyRes.msgElements.Count > 0
                                                    && KeyRes.msgElements.GetMsgElement(MsgDecodedEnum.EPP_KEY1_X) != null
                                                    && KeyRes.msgElements.GetMsgElement(MsgDecodedEnum.EPP_KEY1_G) != null
                                                    && KeyRes.msgElements.GetMsgElement(MsgDecodedEnum.EPP_KEY1_P) != null)
                                                {
                                                    // All three key elements are present here, so
                                                    // their payloads can be read directly.
                                                    if (CertEng.VerifyQuavilorChipSignature(KeyRes.msgElements.GetMsgElement(MsgDecodedEnum.EPP_KEY1_X).PayloadBytes, KeyRes.msgElements.GetMsgElement(MsgDecodedEnum.EPP_KEY1_G).PayloadBytes, KeyRes.msgElements.GetMsgElement(MsgDecodedEnum.EPP_KEY1_P).PayloadBytes))
                                                    {
                                                        ValidateChipSignature.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(ValidateChipSignature, KeyRes.QiMsgs.First().GlobalPktIndex, KeyRes.QiMsgs.First().dStartTime, KeyRes.QiMsgs.First().dStopTime);
                                                        ValidateChipSignature.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                        qITest.AddTest(ValidateChipSignature);
                                                    }
                                                    else
                                                    {
                                                        ValidateChipSignature.UpdateTestResult(TestResult.FAIL);
                                                        ValidateChipSignature.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(ValidateChipSignature);
                                                    }
                                                }
                                                else
                                                {
                                                    // Missing key elements produce the same description
                                                    // text as a signature that failed verification.
                                                    ValidateChipSignature.UpdateTestResult(TestResult.FAIL);
                                                    ValidateChipSignature.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                    qITest.AddTest(ValidateChipSignature);
                                                }
                                            }

                                            // The PermisionToState message is reported under the
                                            // final authentication request step; on a null result
                                            // that step is added alone and nothing further is
                                            // checked.
                                            var FAReqPstatereq = m_ObjComm.objhelper.ValidateAuthExpectedMsgs(Step7_Tx_500mA, m_ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.PermisionToState, 0);
                                            if (FAReqPstatereq != null)
                                            {
                                                qITest.AddTest(Step7_Tx_500mA);
                                                // The final response and signature are judged from
                                                // the firmware assertion messages, using the first
                                                // entry whose packet type is AUTH_REQ.
                                                var ASReq = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.AUTH_REQ);
                                                if (ASReq != null)
                                                {
                                                    // Both remaining steps share one outcome: an
                                                    // AUTH_REQ assertion with a PASS status passes the
                                                    // response and the signature together, and any other
                                                    // status fails both.
                                                    if (ASReq.AuthPktType == Auth_Pkt_Type.AUTH_REQ && ASReq.AuthStat == Auth_Status.PASS)
                                                    {
                                                        Step7_Tx_500mA1.UpdateTestResult(TestResult.PASS);
                                                        qITest.AddTest(Step7_Tx_500mA1);

                                                        Step7_Tx_500mA2.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(Step7_Tx_500mA2, ASReq.GlobalPktIndex, ASReq.dStartTime, ASReq.dStopTime);
                                                        Step7_Tx_500mA2.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                                        qITest.AddTest(Step7_Tx_500mA2);


                                                    }
                                                    else
                                                    {
                                                        Step7_Tx_500mA1.UpdateTestResult(TestResult.FAIL);
                                                        qITest.AddTest(Step7_Tx_500mA1);

                                                        Step7_Tx_500mA2.UpdateTestResult(TestResult.FAIL);
                                                        Step7_Tx_500mA2.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(Step7_Tx_500mA2);
                                                    }
                                                }
                                                else
                                                {
                                                    // On this path only the signature step is reported;
                                                    // the final authentication response step is not
                                                    // added.
                                                    Step7_Tx_500mA2.UpdateTestResult(TestResult.Fail_Acquisition);
                                                    Step7_Tx_500mA2.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                                    qITest.AddTest(Step7_Tx_500mA2);
                                                }
                                            }
                                            else
                                                qITest.AddTest(Step7_Tx_500mA);
                                        }
                                        else
                                            qITest.AddTest(Step6_Tx_500mA);
                                    }
                                    else
                                    {
                                        // A missing PPID response is marked FAIL rather than
                                        // Fail_Acquisition, and none of the authentication steps
                                        // below it are reported.
                                        Step5_Tx_500mA1.UpdateTestDesc("Response message PPID not found, Verify the setup and rerun");
                                        Step5_Tx_500mA1.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(Step5_Tx_500mA1);
                                    }
                                }
                                else
                                {
                                    // Without a Request_PPID packet the control error step between
                                    // the proprietary requests, the PPID response and all
                                    // authentication steps are left out.
                                    Step5_Tx_500mA.UpdateTestResult(TestResult.Fail_Acquisition);
                                    Step5_Tx_500mA.UpdateTestDesc("Tester failed to send Request_PPID packet, verify the setup and rerun.");
                                    qITest.AddTest(Step5_Tx_500mA);

                                }
                            }
                            else
                            {
                                // A missing 500 mA step ends the chain, so no control error
                                // counts, proprietary requests or authentication steps are
                                // reported.
                                Step2_Tx_500mA.UpdateTestResult(TestResult.Fail_Acquisition);
                                Step2_Tx_500mA.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(Step2_Tx_500mA);
                            }
                        }
                        else
                        {
                            // A missing 250 mA step ends the chain right after the voltage check.
                            Step1_Tx_250mA.UpdateTestResult(TestResult.Fail_Acquisition);
                            Step1_Tx_250mA.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(Step1_Tx_250mA);
                        }
                    }
                }
                else
                {
                    // When the phase lookup fails, the voltage step is reported as not acquired
                    // with a description naming the missing request.
                    ValidateVrList.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    ValidateVrList.UpdateTestResult(TestResult.Fail_Acquisition);
                    qITest.AddTest(ValidateVrList);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_10_4_ADC_Data_Packets_Check_PP_TC_AUTH_ADC -> ValidateTest1()" + ex); }

            // Any exception above is logged by the catch with the class and method name and then
            // swallowed; child steps added before it remain in qITest.
            return bRetVal;
        }
        #endregion

        #region FWUpdate Status msg
        /// <summary>
        /// Builds the status description that ExecuteTestcase passes to waitforvalidMsgs, creating
        /// a fresh instance on each call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List< StatusMessageElement > statusMsgs = new List<StatusMessageElement>();
            // The single watched element is a Proprietary_0x68 message decoded as a control error
            // value, which is the same packet type that the control error windows in ValidateTest1
            // count.
            StatusMessageElement ComStablisZero = new StatusMessageElement(MsgType.Proprietary_0x68, false, 1, MsgDecodedEnum.CONTROL_ERROR_VALUE);
            // The two texts tell the operator whether such a packet has been seen yet, the second
            // asking them to adjust the coil.
            ComStablisZero.strReceivedExpData = "Tester established Communication with BSUT.";
            ComStablisZero.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgs.Add(ComStablisZero);

          
            // The list and the value 10 go to the StatusMessage constructor, and this object is
            // handed straight to waitforvalidMsgs.
            return new StatusMessage(statusMsgs, 10);
        }
        #endregion
    }
}
