/*
 * Checks, on a captured Qi message trace, how a PTx answers the tester's XCAP request while an
 * NFC-A reference tag lies on the BSUT. ExecuteTestcase asks whether the PTx supports NFC object
 * protection and the GRQ/xcap data packet. On Yes, for a selected case, it runs the DC measurement
 * prompt, has the operator place the coil and tag, runs the measurement and waits against
 * AddStatusMsgs' template. It then stores the capture in qIvalidationhelpers. ValidateTest later
 * hands the first capture to its overload, where the decoded TDE value decides which TDE and TDS
 * values are expected.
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
    /// testCase must be assigned before ExecuteTestcase or ValidateTest runs, because both use it
    /// without a null check.
    /// </summary>
    public class TD_8_3_34_PTX_CPX_NEG_S09_NFC_003 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Tester link for service control, operator steps, capture and the objhelper lookups; it
        /// is obtained in the constructor.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase, null until set from outside; ValidateTest reads it through
        /// both names.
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
        /// Filled by ExecuteTestcase; ValidateTest uses only index 0, and an empty list counts as a
        /// failed capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        /// <summary>
        /// Starting with an empty list lets ValidateTest test Count without guarding against null.
        /// </summary>
        public TD_8_3_34_PTX_CPX_NEG_S09_NFC_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Calls Start_Service before the operator prompt and Stop_Service after both branches. The
        /// return value stays false; results go through TestResultObject and the capture list.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId);

            DialogResult Result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/xcap data packet ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            // A No answer records PASS with a not-applicable text and skips capture; ValidateTest
            // then leaves that PASS alone.
            if (Result == DialogResult.Yes)
            {
                // If the case is not selected, nothing is captured and ValidateTest turns any
                // non-PASS result into ERROR.
                if (testCase.TestResultObject.m_IsSelected == true)
                {
                    ObjComm.StartTestCase_V_1_3(1, CoilType.Tx10Ref, SectionID.Section_14, true);

                    ObjComm.Pol_UserInteractions(TestAction.DC_MeasurementPrompt, CoilType.Rx10D, true, true);
                    ObjComm.WaitFor(500);
                    // The OK dialog holds the flow until the operator has placed the coil with the
                    // NFC-A tag, so the measurement after it starts with the tag in place.
                    FWAppObj.FWHost.ShowMessage("Place the Coil along with NFC-A Reference Tag centered with coil on BSUT and click ok", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    ObjComm.Pol_UserInteractions(TestAction.DC_Measurement, CoilType.Tx10Ref, false, true);

                    // Waits on the tester with the two-minute timing parameter and the
                    // QEN-then-XCAP template before the messages are taken.
                    ObjComm.waitforvalidMsgs(10, 
                        ObjComm.QITimingParameters._2_MinutesDelay, 
                        ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // This capture, tagged NONE and Tx10Ref, becomes qIvalidationhelpers[0] for
                    // ValidateTest.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tx10Ref));
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection and GRQ/xcap packet");
            }

            ObjComm.Stop_Service(testCase.TestId);

            return retVal;
        }

        /// <summary>
        /// Runs only outside manual mode. With a capture it delegates to the overload; without one
        /// it sets ERROR unless the result is already PASS.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            if (!(ModuleHelper.IsManualMode))  //when executed in automode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's current result back through UpdateTestResult after
                    // the sub-tests have been added.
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
        /// Builds qITest's sub-results step by step, and each step depends on the previous one
        /// passing: no QEN with 49 in its first element, then a QEN with 50, then a reply, then an
        /// XCAP reply with its fields checked. The first failing step adds one ERROR or FAIL and
        /// stops. Always returns false; exceptions are logged and swallowed.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            QITestResult xcap = null, grq_cap = null, xcap_reserved_bit_check = null, xcap_tps_msb = null, xcap_tde = null, xcap_tds = null;


            try
            {
                // The numbers 0 to 5 order the six sub-tests; only the ones the chain reaches get
                // added to qITest.
                xcap = new QITestResult("TD_8_3_34 : Replace GRQ/CAP with GRQ/XCAP", 0);
                grq_cap = new QITestResult("TD_8_3_34 : Verify Response for GRQ/XCAP", 1);
                xcap_reserved_bit_check = new QITestResult("TD_8_3_34 : Verify Reserved bits in XCAP", 2);
                xcap_tps_msb = new QITestResult("TD_8_3_34 : Verify TPS in XCAP", 3);
                xcap_tde = new QITestResult("TD_8_3_34 : Verify TDE in XCAP", 4);
                xcap_tds = new QITestResult("TD_8_3_34 : Verify TDS in XCAP", 5);
                //Verify GRQ/CAP is not sent by Tester
                QIMsg msg_grqNFC = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.QEN && x.iMsgElements[0].ParamValue == 49);
                // Null here means no QEN message had 49 in its first element, which the texts
                // report as GRQ/CAP being replaced. Every QEN message's iMsgElements[0] is read,
                // so an empty element list throws into the catch.
                if (msg_grqNFC == null)
                {
                    xcap.UpdateTestResult(TestResult.PASS);
                    xcap.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(xcap);

                    // Only the earliest QEN message with 50 in its first element is taken as the
                    // request.
                    QIMsg msg_grqXCAP = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.QEN && x.iMsgElements[0].ParamValue == 50);
                    if (msg_grqXCAP != null)
                    {
                        grq_cap.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(msg_grqXCAP.dStartTime, Units.MILLISECOND));

                        //Verify PTX's response for GRQ/XCAP packet
                        QIMsg response_Msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, msg_grqXCAP, MsgDecodedEnum.qi_QEN);
                        // No reply found yields ERROR, mapped to the request packet's index and
                        // start and stop times.
                        if (response_Msg != null)
                        {
                            // A non-XCAP reply is a FAIL and skips the reserved-bit, TPS, TDE and
                            // TDS sub-tests.
                            if (response_Msg.msgType == MsgType.XCAP)
                            {
                                grq_cap.UpdateTestResult(TestResult.PASS);
                                grq_cap.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(response_Msg.dStartTime, Units.MILLISECOND));

                                //Verify XCAP Reserved bits

                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(xcap_reserved_bit_check, response_Msg, 0, MsgDecodedEnum.qi_XCAP, ByteInd.Byte1);
                                // Field sub-tests go into qITest before grq_cap, which is added
                                // once the branch ends.
                                qITest.AddTest(xcap_reserved_bit_check);
                                //Verify TPS
                                ObjComm.objhelper.VerifyXCAP(xcap_tps_msb, response_Msg, -1, 1, -1, -1);
                                // Only the second trailing argument of VerifyXCAP is set (1),
                                // matching the TPS sub-test; the other positions hold -1.
                                qITest.AddTest(xcap_tps_msb);
                                //Verify TDE 
                                QIMsgElement tde = ObjComm.objhelper.GetQIdecodedElement(response_Msg.iMsgElements, MsgDecodedEnum.qi_XCAP_Transmit_Data_Element_exists);
                                // The decoded TDE value decides what TDS must be. ParamValue 1
                                // expects TDE 1 and TDS 1, and any other value expects both to be
                                // 0. If no TDE element is decoded, tde?.ParamValue is null, null
                                // == 1 is false, and the else branch expects 0 for both.
                                if (tde?.ParamValue == 1)
                                {
                                    ObjComm.objhelper.VerifyXCAP(xcap_tde, response_Msg, -1, -1, 1, -1);
                                    qITest.AddTest(xcap_tde);
                                    // Verify TDS
                                    ObjComm.objhelper.VerifyXCAP(xcap_tds, response_Msg, -1, -1, -1, 1);
                                    qITest.AddTest(xcap_tds);
                                }
                                else
                                {
                                    // The third trailing argument carries the expected TDE and the
                                    // fourth the expected TDS.
                                    ObjComm.objhelper.VerifyXCAP(xcap_tde, response_Msg, -1, -1, 0, -1);
                                    qITest.AddTest(xcap_tde);
                                    ObjComm.objhelper.VerifyXCAP(xcap_tds, response_Msg, -1, -1, -1, 0);
                                    qITest.AddTest(xcap_tds);
                                }
                            }
                            else
                            {
                                grq_cap.UpdateTestResult(TestResult.FAIL);
                                grq_cap.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(msg_grqXCAP.dStartTime, Units.MILLISECOND));
                            }
                            // Shared by the XCAP and non-XCAP outcomes, so grq_cap is located at
                            // the reply packet either way.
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
                        // Reached when no QEN message carries 49 or 50; the passing first sub-test
                        // is then followed by this ERROR.
                        grq_cap.UpdateTestResult(TestResult.ERROR);
                        grq_cap.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(grq_cap);
                    }
                }
                else
                {
                    // A 49 message stops the chain at once, with one ERROR at that packet's index
                    // and times.
                    xcap.UpdateTestResult(TestResult.ERROR);
                    xcap.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(msg_grqNFC.dStartTime, Units.MILLISECOND));
                    ModuleHelper.Map_TestResult_Index_Timing(xcap, msg_grqNFC.GlobalPktIndex, msg_grqNFC.dStartTime, msg_grqNFC.dStopTime);
                    qITest.AddTest(xcap);
                }

            }
            catch (Exception ex)
            {
                // The INFO log entry is the only trace of an exception; the case result is not
                // changed here.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the template that waitforvalidMsgs checks against: a tester QEN numbered 1 and a
        /// BSUT XCAP numbered 2. Each carries a received and a not-received text, and the
        /// StatusMessage is created with a count of 2.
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
