/*
 * Checks how a PTx answers the tester's XCAP request, using a captured Qi message trace.
 * ExecuteTestcase asks the operator whether the PTx supports NFC object protection. On Yes, and
 * only if the case is selected, it starts the case, runs the DC measurement prompt and
 * measurement, and waits against the template from AddStatusMsgs. It then stores the capture as
 * one QIvalidationhelper. ValidateTest passes the first stored helper to its overload, which adds
 * a chain of sub-results to the case's TestResultObject. ExecuteTestcase must run first, because
 * it alone fills qIvalidationhelpers.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_3.NFC
{
    /// <summary>
    /// The runner has to assign testCase before calling ExecuteTestcase or ValidateTest, because
    /// both use it without a null check.
    /// </summary>
    public class TD_8_3_33_PTX_CPX_NEG_S09_NFC_002 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Tester link used for service start and stop, operator steps, message capture and the
        /// objhelper lookups; it is set in the constructor and can be replaced through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; it stays null until assigned. ValidateTest reads it both
        /// through testCase and directly as testObj.
        /// </summary>
        private TestCaseDetails testObj = null;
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

        /// <summary>
        /// Receives one entry per ExecuteTestcase run that reaches the measurement; ValidateTest
        /// only examines the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        /// <summary>
        /// The list starts empty rather than null, so ValidateTest can read Count even when no
        /// capture was made.
        /// </summary>
        public TD_8_3_33_PTX_CPX_NEG_S09_NFC_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Stop_Service runs on both branches. The return value stays false on every path; the
        /// outcome is carried by TestResultObject and the capture list instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId);

            DialogResult Result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            // Answering No marks the case PASS with a not-applicable text and captures nothing;
            // that PASS later keeps ValidateTest's empty-list branch from setting ERROR.
            if (Result == DialogResult.Yes)
            {
                // Yes on an unselected case leaves the list empty, so ValidateTest reports ERROR
                // unless the result is already PASS.
                if (testCase.TestResultObject.m_IsSelected == true)
                {
                    ObjComm.StartTestCase_V_1_3(1, CoilType.Tx10Ref, SectionID.Section_14, true);

                    ObjComm.Pol_UserInteractions(TestAction.DC_MeasurementPrompt, CoilType.Rx10D, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.DC_Measurement, CoilType.Tx10Ref, true, true);

                    // Waits on the tester with the two-minute timing parameter and the two-message
                    // template from AddStatusMsgs, before the updated messages are read on the
                    // next line.
                    ObjComm.waitforvalidMsgs(10,ObjComm.QITimingParameters._2_MinutesDelay,
                        ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Tags the capture with ComplianceSubtestEnum.NONE and the Tx10Ref coil; this
                    // is the entry that ValidateTest reads as qIvalidationhelpers[0].
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tx10Ref));
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection");
            }

            ObjComm.Stop_Service(testCase.TestId);

            return retVal;
        }

        /// <summary>
        /// Acts only in automatic mode; in manual mode it leaves the result untouched and returns
        /// false. With no capture and a non-PASS result it sets ERROR, so a No answer, which
        /// already set PASS, is left alone.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            if (!(ModuleHelper.IsManualMode))  //when executed in automode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current result back into UpdateTestResult once
                    // the overload has added its sub-tests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    if (testObj.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs the checks as a chain in which each step needs the one before it to succeed. A
        /// failing step adds a single ERROR or FAIL sub-test and ends the chain. The return value
        /// is always false. Any exception is logged and swallowed, and sub-tests added before it
        /// stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            QITestResult xcap = null, grq_cap = null, xcap_reserved_bit_check = null, xcap_tps_msb = null, xcap_tde = null, xcap_tds = null;


            try
            {
                // The second argument numbers the six sub-tests 0 to 5. All six are created here,
                // but qITest only receives those that the chain actually reaches.
                xcap = new QITestResult("TD_8_3_33 : Replace GRQ/CAP with GRQ/XCAP", 0);
                grq_cap = new QITestResult("TD_8_3_33 : Verify Response for GRQ/XCAP", 1);
                xcap_reserved_bit_check = new QITestResult("TD_8_3_33 : Verify Reserved bits in XCAP", 2);
                xcap_tps_msb = new QITestResult("TD_8_3_33 : Verify TPS in XCAP", 3);
                xcap_tde = new QITestResult("TD_8_3_33 : Verify TDE in XCAP", 4);
                xcap_tds = new QITestResult("TD_8_3_33 : Verify TDS in XCAP", 5);


                //Verify GRQ/CAP is not sent by Tester
                QIMsg msg_grqNFC = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.QEN && x.iMsgElements[0].ParamValue == 49);
                // Passes only if no QEN message has ParamValue 49 in its first element; the texts
                // call such a message GRQ/CAP. The predicate reads iMsgElements[0] of every QEN
                // message, so one with no elements throws into the catch block.
                if (msg_grqNFC == null)
                {
                    xcap.UpdateTestResult(TestResult.PASS);
                    xcap.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(xcap);

                    // Find returns the earliest match, so when several QEN messages carry 50 only
                    // the first one is treated as the request.
                    QIMsg msg_grqXCAP = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.QEN && x.iMsgElements[0].ParamValue == 50);
                    if (msg_grqXCAP != null)
                    {
                        grq_cap.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(msg_grqXCAP.dStartTime, Units.MILLISECOND));

                        //Verify PTX's response for GRQ/XCAP packet
                        QIMsg response_Msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, msg_grqXCAP, MsgDecodedEnum.qi_QEN);
                        // Null means GetQImessageResponse found no reply to the request in the
                        // capture. That gives ERROR, located at the request packet's index and
                        // times.
                        if (response_Msg != null)
                        {
                            // A reply of another type is a FAIL rather than an ERROR, and the
                            // field checks are skipped.
                            if (response_Msg.msgType == MsgType.XCAP)
                            {
                                grq_cap.UpdateTestResult(TestResult.PASS);
                                grq_cap.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(response_Msg.dStartTime, Units.MILLISECOND));

                                //Verify XCAP Reserved bits

                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(xcap_reserved_bit_check, response_Msg, 0, MsgDecodedEnum.qi_XCAP, ByteInd.Byte1);
                                // Sub-tests are added in check order, so reserved bits, TPS, TDE
                                // and TDS are listed ahead of grq_cap, which is added after them.
                                qITest.AddTest(xcap_reserved_bit_check);
                                //Verify TPS
                                ObjComm.objhelper.VerifyXCAP(xcap_tps_msb, response_Msg, -1, 1, -1, -1);
                                // Each VerifyXCAP call sets exactly one of its four trailing
                                // arguments and leaves -1 in the others. Here the second is 1 for
                                // TPS; below, the fourth is 0 for TDS.
                                qITest.AddTest(xcap_tps_msb);
                                //Verify TDE 
                                xcap_tde.UpdateTestResult(TestResult.PASS);
                                // TDE is set to PASS whatever its value and only reports that
                                // value. If no TDE element is decoded, ?. yields null and
                                // string.Format prints nothing after "set to".
                                xcap_tde.UpdateTestDesc(string.Format("TDE field set to {0}", ObjComm.objhelper.GetQIdecodedElement(response_Msg.iMsgElements, MsgDecodedEnum.qi_XCAP_Transmit_Data_Element_exists)?.ParamValue));
                                qITest.AddTest(xcap_tde);
                                // Verify TDS
                                ObjComm.objhelper.VerifyXCAP(xcap_tds, response_Msg, -1, -1, -1, 0);
                                qITest.AddTest(xcap_tds);
                            }
                            else
                            {
                                grq_cap.UpdateTestResult(TestResult.FAIL);
                                grq_cap.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(msg_grqXCAP.dStartTime, Units.MILLISECOND));
                            }
                            // Runs for XCAP and non-XCAP replies alike, so once a reply exists
                            // grq_cap points at the reply packet.
                            ModuleHelper.Map_TestResult_Index_Timing(grq_cap, response_Msg.GlobalPktIndex, response_Msg.dStartTime, response_Msg.dStopTime);
                            qITest.AddTest(grq_cap);
                        }
                        else
                        {
                            grq_cap.UpdateTestResult(TestResult.ERROR);
                            grq_cap.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(msg_grqXCAP.dStartTime, Units.MILLISECOND));
                            ModuleHelper.Map_TestResult_Index_Timing(grq_cap, msg_grqXCAP.GlobalPktIndex, msg_grqXCAP.dStartTime, msg_grqXCAP.dStopTime);
                            qITest.AddTest(grq_cap);
                        }
                    }
                    else
                    {
                        // With neither a 49 nor a 50 QEN message present, the first sub-test
                        // passes and this ERROR is the only other entry.
                        grq_cap.UpdateTestResult(TestResult.ERROR);
                        grq_cap.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(grq_cap);
                    }
                }
                else
                {
                    // A 49 message ends validation with this single ERROR, located at that packet;
                    // the 50 request is never looked for.
                    xcap.UpdateTestResult(TestResult.ERROR);
                    xcap.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(msg_grqNFC.dStartTime, Units.MILLISECOND));
                    ModuleHelper.Map_TestResult_Index_Timing(xcap, msg_grqNFC.GlobalPktIndex, msg_grqNFC.dStartTime, msg_grqNFC.dStopTime);
                    qITest.AddTest(xcap);
                }

            }
            catch (Exception ex)
            {
                // Logged at INFO level with the test id; the exception does not change the case
                // result.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the template that waitforvalidMsgs checks against. It holds two entries, numbered
        /// 1 and 2: a QEN from the tester and an XCAP from the BSUT. Each entry has a received text
        /// and a not-received text, and the StatusMessage is created with a count of 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> Arg_StatusMsgElementList = new List<StatusMessageElement>();

            StatusMessageElement SME_A = new StatusMessageElement(MsgType.QEN, false, 1,
                MsgDecodedEnum.qi_QEN);
            SME_A.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            SME_A.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            Arg_StatusMsgElementList.Add(SME_A);

            StatusMessageElement SME_1A = new StatusMessageElement(MsgType.XCAP, false, 2,
                MsgDecodedEnum.qi_QEN);
            SME_1A.strReceivedExpData = "BSUT sent XCAP packet.";
            SME_1A.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            Arg_StatusMsgElementList.Add(SME_1A);

            return new StatusMessage(Arg_StatusMsgElementList, 2);
        }
    }
}
