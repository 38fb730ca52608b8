/*
 * Checks, on a captured Qi message trace, how a PTx answers the tester's XCAP request while an
 * NFC-B reference tag is centred with the coil on the BSUT. ExecuteTestcase asks whether NFC
 * object protection and the GRQ/xcap packet are supported. On Yes, for a selected case, it
 * prompts, has the operator place coil and tag, measures and waits against AddStatusMsgs'
 * template. It then stores the capture. ValidateTest passes the first capture to its overload,
 * which records a chain of sub-results in which the decoded TDE value sets the expected TDE and
 * TDS values.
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
    /// Both ExecuteTestcase and ValidateTest use testCase without a null check, so the runner has
    /// to assign it before calling either.
    /// </summary>
    public class TD_8_3_34_PTX_CPX_NEG_S09_NFC_004 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Obtained in the constructor and used for service control, operator steps, capture and
        /// objhelper lookups.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; it remains null until assigned, and ValidateTest reads it
        /// under both names.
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
        /// Captures appended by ExecuteTestcase; ValidateTest reads only the first entry, and an
        /// empty list is reported as an incomplete capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        /// <summary>
        /// An empty, non-null list lets ValidateTest read Count safely before any capture has been
        /// made.
        /// </summary>
        public TD_8_3_34_PTX_CPX_NEG_S09_NFC_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started before the applicability question and stopped after either
        /// answer. The return value is false on every path; outcomes are written to
        /// TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId);

            DialogResult Result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/xcap data packet ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            // On No the case is marked PASS as not applicable and no capture is made; that PASS
            // stops ValidateTest from turning the result into ERROR.
            if (Result == DialogResult.Yes)
            {
                // An unselected case skips capture, so ValidateTest sets ERROR unless the result
                // is already PASS.
                if (testCase.TestResultObject.m_IsSelected == true)
                {
                    ObjComm.StartTestCase_V_1_3(1, CoilType.Tx10Ref, SectionID.Section_14, true);

                    ObjComm.Pol_UserInteractions(TestAction.DC_MeasurementPrompt, CoilType.Rx10D, true, true);
                    ObjComm.WaitFor(500);
                    // This dialog blocks until the operator confirms the coil and NFC-B tag are
                    // placed, so the measurement that follows runs with the tag present.
                    FWAppObj.FWHost.ShowMessage("Place the Coil along with NFC-B Reference Tag centered with coil on BSUT and click ok", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    ObjComm.Pol_UserInteractions(TestAction.DC_Measurement, CoilType.Tx10Ref, false, true);

                    // Waits with the two-minute timing parameter and the two-message template,
                    // then the next line reads the updated messages.
                    ObjComm.waitforvalidMsgs(10,
                        ObjComm.QITimingParameters._2_MinutesDelay,
                        ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Stored with ComplianceSubtestEnum.NONE and Tx10Ref; ValidateTest reads it as
                    // qIvalidationhelpers[0].
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tx10Ref));
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC protection and GRQ/xcap packet");
            }

            ObjComm.Stop_Service(testCase.TestId);

            return retVal;
        }

        /// <summary>
        /// Skipped entirely in manual mode. With a capture it delegates to the overload; otherwise
        /// a non-PASS result becomes ERROR.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            if (!(ModuleHelper.IsManualMode))  //when executed in automode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current result back through UpdateTestResult once
                    // the sub-tests are in.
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
        /// Walks a chain in which each check runs only after the previous one passed. First no 49
        /// QEN message may appear, then a 50 QEN request must exist, a reply must follow, and the
        /// reply must be XCAP. Its fields are checked last. The first failure adds one ERROR or
        /// FAIL and ends the chain. Always returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            QITestResult xcap = null, grq_cap = null, xcap_reserved_bit_check = null, xcap_tps_msb = null, xcap_tde = null, xcap_tds = null;


            try
            {
                // Sub-tests are numbered 0 to 5 and created up front; qITest only receives those
                // the chain reaches.
                xcap = new QITestResult("TD_8_3_34 : Replace GRQ/CAP with GRQ/XCAP", 0);
                grq_cap = new QITestResult("TD_8_3_34 : Verify Response for GRQ/XCAP", 1);
                xcap_reserved_bit_check = new QITestResult("TD_8_3_34 : Verify Reserved bits in XCAP", 2);
                xcap_tps_msb = new QITestResult("TD_8_3_34 : Verify TPS in XCAP", 3);
                xcap_tde = new QITestResult("TD_8_3_34 : Verify TDE in XCAP", 4);
                xcap_tds = new QITestResult("TD_8_3_34 : Verify TDS in XCAP", 5);


                //Verify GRQ/CAP is not sent by Tester
                QIMsg msg_grqNFC = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.QEN && x.iMsgElements[0].ParamValue == 49);
                // Passes when no QEN message has 49 in its first element. Because Find reads
                // iMsgElements[0] on each QEN message, a QEN with no elements throws and ends in
                // the catch block.
                if (msg_grqNFC == null)
                {
                    xcap.UpdateTestResult(TestResult.PASS);
                    xcap.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(xcap);

                    // Find picks the earliest QEN with 50 in its first element as the request.
                    QIMsg msg_grqXCAP = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.QEN && x.iMsgElements[0].ParamValue == 50);
                    if (msg_grqXCAP != null)
                    {
                        grq_cap.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(msg_grqXCAP.dStartTime, Units.MILLISECOND));

                        //Verify PTX's response for GRQ/XCAP packet
                        QIMsg response_Msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, msg_grqXCAP, MsgDecodedEnum.qi_QEN);
                        // Without a reply the sub-test is ERROR, located at the request packet's
                        // index and timing.
                        if (response_Msg != null)
                        {
                            // Any reply type other than XCAP is a FAIL, and the field checks are
                            // skipped.
                            if (response_Msg.msgType == MsgType.XCAP)
                            {
                                grq_cap.UpdateTestResult(TestResult.PASS);
                                grq_cap.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(response_Msg.dStartTime, Units.MILLISECOND));

                                //Verify XCAP Reserved bits

                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(xcap_reserved_bit_check, response_Msg, 0, MsgDecodedEnum.qi_XCAP, ByteInd.Byte1);
                                // The field sub-tests are added ahead of grq_cap, which is only
                                // added after this branch completes.
                                qITest.AddTest(xcap_reserved_bit_check);
                                //Verify TPS
                                ObjComm.objhelper.VerifyXCAP(xcap_tps_msb, response_Msg, -1, 1, -1, -1);
                                // TPS is checked through the second trailing VerifyXCAP argument,
                                // set to 1, with -1 in the other three.
                                qITest.AddTest(xcap_tps_msb);
                                //Verify TDE 
                                QIMsgElement tde = ObjComm.objhelper.GetQIdecodedElement(response_Msg.iMsgElements, MsgDecodedEnum.qi_XCAP_Transmit_Data_Element_exists);
                                // The decoded TDE value picks the expectations. ParamValue 1
                                // expects TDE 1 and TDS 1, and 0 or any other value expects both
                                // to be 0. A missing TDE element makes tde?.ParamValue null, the
                                // comparison false, and the else branch applies.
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
                                    // Third trailing argument is the expected TDE, fourth the
                                    // expected TDS.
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
                            // Runs after both the XCAP and the non-XCAP outcome, tying grq_cap to
                            // the reply packet.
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
                        // Reached when no QEN message carries 49 or 50; this ERROR follows the
                        // passing first sub-test.
                        grq_cap.UpdateTestResult(TestResult.ERROR);
                        grq_cap.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(grq_cap);
                    }
                }
                else
                {
                    // A 49 message ends the chain here, with one ERROR at its packet; no further
                    // checks run.
                    xcap.UpdateTestResult(TestResult.ERROR);
                    xcap.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(msg_grqNFC.dStartTime, Units.MILLISECOND));
                    ModuleHelper.Map_TestResult_Index_Timing(xcap, msg_grqNFC.GlobalPktIndex, msg_grqNFC.dStartTime, msg_grqNFC.dStopTime);
                    qITest.AddTest(xcap);
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged at INFO with the test id; the case result is left
                // as it is.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the template waitforvalidMsgs checks against: a tester QEN numbered 1 and a BSUT
        /// XCAP numbered 2, each with received and not-received texts. The StatusMessage is created
        /// with a count of 2.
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
