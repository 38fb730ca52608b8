/*
 * Defines two tester-driven test cases that check whether the BSUT answers an extended capability
 * request with an XCAP packet while NFC reference tags lie on it. The two cases differ only in the
 * tags the operator is told to place. In each class, ExecuteTestcase asks the operator whether the
 * PTx supports the feature, runs a capture through the shared tester configuration object, and
 * appends the captured messages to its helper list. ValidateTest is called afterwards: it hands
 * the first captured set to the two-argument overload, which searches the messages and adds
 * sub-results to the test's result object. AddStatusMsgs supplies the request and reply pair that
 * the capture waits for.
 */
using PelvoTec;
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_3.NFC
{
    /// <summary>
    /// Test case run with two NFC-A reference tags on the BSUT. Its state is three fields: the
    /// tester configuration, the case details the caller assigns, and the captured message sets
    /// that ExecuteTestcase fills and ValidateTest reads.
    /// </summary>
    public class TD_8_3_35_PTX_CPX_NEG_S09_NFC_007 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase or ValidateTest runs, since
        /// both read its TestId and TestResultObject.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is appended per confirmed, selected run, and validation reads only entry 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get => testObj;
            set => testObj = value;
        }

        public QI_TesterCommCfg ObjComm
        {
            get => m_ObjComm;
            set => m_ObjComm = value;
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get => _qivalidation;
            set => _qivalidation = value;
        }
        /// <summary>
        /// Takes the configuration from GetTesterCommCfgObject and starts with an empty capture
        /// list, so ValidateTest sees Count 0 until a capture has been stored.
        /// </summary>
        public TD_8_3_35_PTX_CPX_NEG_S09_NFC_007()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Brackets the whole run between Start_Service and Stop_Service, keyed by the test id, and
        /// Stop_Service runs after either answer to the prompt. returnval is never reassigned, so
        /// this returns false on every path; outcomes are recorded in the result object instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool returnval = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            // Operator gate: a No answer skips the capture and records NR. ValidateTest later
            // leaves that NR in place, because its INV fallback is skipped when the result is NR.
            DialogResult result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/xcap data packet ?", "",
                     MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            if (result == DialogResult.Yes)
            {
                // On a Yes answer for a case that is not selected, nothing is captured or
                // recorded. If ValidateTest is then called, it finds an empty list and marks the
                // result INV unless it is already NR.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The tester session starts, any object is cleared and WaitFor(500) elapses
                    // before the operator is prompted, so the coil and tags are placed on a
                    // cleared setup.
                    ObjComm.StartTestCase_V_1_3(true, CoilType.NONE, SectionID.WPC_QI_1_2_EXT);
                    ObjComm.Pol_UserInteractions(TestAction.ClearObject, CoilType.PRU_CAL_COIL);
                    ObjComm.WaitFor(500);
                    FWAppObj.FWHost.ShowMessage("Place the Coil along with Two NFC-A Reference Tags centered with coil on BSUT and click ok", ModuleHelper.AppName,
                             MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    // After placement, waitforvalidMsgs waits for the pair described by
                    // AddStatusMsgs, using the two-minute timing parameter. Getupdatedmsgs then
                    // supplies the captured messages to a new helper.
                    ObjComm.Pol_UserInteractions(TestAction.PlaceObject, CoilType.NONE, false);
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.NR);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection and GRQ/xcap packet");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return returnval;
        }

        /// <summary>
        /// Does nothing in manual mode and returns false. Otherwise it validates a stored capture;
        /// if none is stored, the result becomes INV with a rerun hint unless it is already NR from
        /// the operator's No answer.
        /// </summary>
        public bool ValidateTest()
        {
            bool returnval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's current TestResult back into UpdateTestResult once
                    // the overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testObj.TestResultObject.TestResult != TestResult.NR)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INV);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return returnval;
        }
        /// <summary>
        /// Walks a decision tree over the captured messages. If a GeneralRequest whose first
        /// element is 0x31 appears, which the code reports as GRQ/CAP, validation ends with an INV
        /// sub-result. Otherwise the code locates the 0x32 request, reported as GRQ/XCAP, fetches
        /// its response and checks the XCAP fields. validationkey is never set, so this returns
        /// false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool validationkey = false;
            try
            {
                // The second constructor argument runs 0 to 5 across the six sub-results. Only the
                // sub-results reached by the branches below are added to qITest.
                QITestResult QIValidationPara1 = new QITestResult("TD_8_3_35 : Replace GRQ/CAP with GRQ/XCAP", 0);
                QITestResult QIValidationPara2 = new QITestResult("TD_8_3_35 : Verify Response for GRQ/XCAP", 1);
                QITestResult QIValidationPara11 = new QITestResult("TD_8_3_35 : Verify Reserved bits in XCAP", 2);
                QITestResult QIValidationPara12 = new QITestResult("TD_8_3_35 : Verify TPS in XCAP", 3);
                QITestResult QIValidationPara13 = new QITestResult("TD_8_3_35 : Verify TDE in XCAP", 4);
                QITestResult QIValidationPara14 = new QITestResult("TD_8_3_35 : Verify TDS in XCAP", 5);
                // Find returns the first match in capture order, so if there are several 0x31
                // requests, only the earliest one's time and packet index are reported.
                var CAPmsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == 0x31);
                if (CAPmsg == null)
                {
                    // When no 0x31 request is present, the first sub-result is recorded as NR and
                    // checking moves on to the 0x32 request.
                    QIValidationPara1.UpdateTestResult(TestResult.NR);
                    QIValidationPara1.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(QIValidationPara1);
                    var GRQmsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == 0x32);
                    if (GRQmsg != null)
                    {
                        QIValidationPara2.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(GRQmsg.dStartTime));
                        // GetQImessageResponse looks for the reply to GRQmsg within the same
                        // message list. A null result is handled by the INV branch below.
                        var responsemsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GRQmsg, MsgDecodedEnum.GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT);
                        if (responsemsg != null)
                        {
                            if (responsemsg.msgType == MsgType.XCAP)
                            {
                                // Each field sub-result is added as soon as it is checked, so
                                // qITest receives the four field checks before the response
                                // sub-result, which is added after this branch.
                                QIValidationPara2.UpdateTestResult(TestResult.NR);
                                QIValidationPara2.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(responsemsg.dStartTime));
                                // Expects value 0 in byte 0 of the HEADER element; the code
                                // reports this as the reserved-bits check.
                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(QIValidationPara11, responsemsg, 0, MsgDecodedEnum.HEADER, ByteInd.BYTE_0);
                                qITest.AddTest(QIValidationPara11);

                                // In each VerifyXCAP call, three of the four trailing arguments
                                // are -1 and one carries the expected value. That position moves
                                // with the sub-result being filled; here it is 1 in the second
                                // position, for TPS.
                                ObjComm.objhelper.VerifyXCAP(QIValidationPara12, responsemsg, -1, 1, -1, -1);
                                qITest.AddTest(QIValidationPara12);
                                // The expected TDE and TDS values depend on the decoded
                                // XCAP_TPx_PRE_SRC_ON element. A value of 1 expects TDE 1 and TDS
                                // 2; a value of 0, any other value or a missing element expects 0
                                // and 0.
                                TeldeVio.QIMsgElement elem = ObjComm.objhelper.GetQIdecodedElement(responsemsg.iMsgElements, MsgDecodedEnum.XCAP_TPx_PRE_SRC_ON);
                                if (elem != null && elem.ParamValue == 1)
                                {
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara13, responsemsg, -1, -1, 1, -1);
                                    qITest.AddTest(QIValidationPara13);
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara14, responsemsg, -1, -1, -1, 2);
                                    qITest.AddTest(QIValidationPara14);
                                }
                                else
                                {
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara13, responsemsg, -1, -1, 0, -1);
                                    qITest.AddTest(QIValidationPara13);
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara14, responsemsg, -1, -1, -1, 0);
                                    qITest.AddTest(QIValidationPara14);
                                }
                            }
                            else
                            {
                                // A response of any other type makes the response sub-result NA.
                                // Its text carries the request's time, while the timing mapped
                                // below still uses the response packet.
                                QIValidationPara2.UpdateTestResult(TestResult.NA);
                                QIValidationPara2.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(GRQmsg.dStartTime));
                            }
                            // Runs for both response types and ties the response sub-result to the
                            // reply's global packet index and start and stop times.
                            ModuleHelper.Map_TestResult_Index_Timing(QIValidationPara2, responsemsg.GlobalPktIndex, responsemsg.dStartTime, responsemsg.dStopTime);
                            qITest.AddTest(QIValidationPara2);
                        }
                        else
                        {
                            // When there is no reply, the sub-result is INV and is tied to the
                            // request packet, as there is no response packet to reference.
                            QIValidationPara2.UpdateTestResult(TestResult.INV);
                            QIValidationPara2.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(GRQmsg.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(QIValidationPara2, GRQmsg.GlobalPktIndex, GRQmsg.dStartTime, GRQmsg.dStopTime);
                            qITest.AddTest(QIValidationPara2);
                        }
                    }
                    else
                    {
                        // A missing 0x32 request gives INV with no packet timing attached, and
                        // nothing further is checked.
                        QIValidationPara2.UpdateTestResult(TestResult.INV);
                        QIValidationPara2.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(QIValidationPara2);
                    }
                }
                else
                {
                    // A 0x31 request makes the first sub-result INV, tied to that packet's index
                    // and times. The 0x32 path is not examined, so only this sub-result is added.
                    QIValidationPara1.UpdateTestResult(TestResult.INV);
                    QIValidationPara1.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(CAPmsg.dStartTime));
                    ModuleHelper.Map_TestResult_Index_Timing(QIValidationPara1, CAPmsg.GlobalPktIndex, CAPmsg.dStartTime, CAPmsg.dStopTime);
                    qITest.AddTest(QIValidationPara1);
                }

            }
            catch (Exception ex)
            {
                // Any exception inside the try is only logged with the test id. Sub-results
                // already added to qITest remain, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return validationkey;
        }
        /// <summary>
        /// Describes the two packets the capture waits for: a GeneralRequest from the tester and an
        /// XCAP from the BSUT, both keyed on GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT. Each entry
        /// carries a received text and a pending text. The final 2 equals the number of entries in
        /// the list.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lst = new List<StatusMessageElement>();

            StatusMessageElement elements = new StatusMessageElement(
                MsgType.GeneralRequest, false, 1, MsgDecodedEnum.GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT);
            elements.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            elements.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            lst.Add(elements);

            // Reassigns the variable for the second entry; the first entry is already in the list
            // and is unaffected.
            elements = new StatusMessageElement(
                MsgType.XCAP, false, 2, MsgDecodedEnum.GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT);
            elements.strReceivedExpData = "BSUT sent XCAP packet.";
            elements.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            lst.Add(elements);
            return new StatusMessage(lst, 2);
        }
    }

    /// <summary>
    /// Matches TD_8_3_35_PTX_CPX_NEG_S09_NFC_007 in state, flow and validation. Only the placement
    /// prompt differs: it asks for one NFC-A and one NFC-B reference tag instead of two NFC-A tags.
    /// </summary>
    public class TD_8_3_35_PTX_CPX_NEG_S09_NFC_008 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured sets accumulate here across runs, and ValidateTest reads only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get => testObj;
            set => testObj = value;
        }

        public QI_TesterCommCfg ObjComm
        {
            get => m_ObjComm;
            set => m_ObjComm = value;
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get => _qivalidation;
            set => _qivalidation = value;
        }
        /// <summary>
        /// Starts with an empty capture list, so ValidateTest takes its INV or NR path until a
        /// capture exists.
        /// </summary>
        public TD_8_3_35_PTX_CPX_NEG_S09_NFC_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false regardless of outcome. Stop_Service is reached after either prompt answer
        /// and closes the service that Start_Service opened for this test id.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool returnval = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            // A No answer records NR with an applicability note and skips the capture.
            DialogResult result = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/xcap data packet ?", "",
                     MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            if (result == DialogResult.Yes)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase_V_1_3(true, CoilType.NONE, SectionID.WPC_QI_1_2_EXT);
                    ObjComm.Pol_UserInteractions(TestAction.ClearObject, CoilType.PRU_CAL_COIL);
                    ObjComm.WaitFor(500);
                    // The only step that differs from the sibling class: the operator places an
                    // NFC-A and an NFC-B tag with the coil.
                    FWAppObj.FWHost.ShowMessage("Place the Coil along with NFC-A & NFC-B Reference Tags centered with coil on BSUT and click ok", ModuleHelper.AppName,
                             MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    ObjComm.Pol_UserInteractions(TestAction.PlaceObject, CoilType.NONE, false);
                    // Waits for the pair from AddStatusMsgs, bounded by the two-minute timing
                    // parameter, then stores the captured messages for validation.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.NR);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection and GRQ/xcap packet");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return returnval;
        }

        /// <summary>
        /// In manual mode nothing is validated. With no capture stored, a result that is not
        /// already NR becomes INV.
        /// </summary>
        public bool ValidateTest()
        {
            bool returnval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testObj.TestResultObject.TestResult != TestResult.NR)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INV);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return returnval;
        }
        /// <summary>
        /// Same decision tree as the sibling overload. A 0x31 request ends validation as INV.
        /// Otherwise the 0x32 request must exist and receive an XCAP reply, whose header byte 0 and
        /// TPS, TDE and TDS fields are then checked.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool validationkey = false;
            try
            {
                QITestResult QIValidationPara1 = new QITestResult("TD_8_3_35 : Replace GRQ/CAP with GRQ/XCAP", 0);
                QITestResult QIValidationPara2 = new QITestResult("TD_8_3_35 : Verify Response for GRQ/XCAP", 1);
                QITestResult QIValidationPara11 = new QITestResult("TD_8_3_35 : Verify Reserved bits in XCAP", 2);
                QITestResult QIValidationPara12 = new QITestResult("TD_8_3_35 : Verify TPS in XCAP", 3);
                QITestResult QIValidationPara13 = new QITestResult("TD_8_3_35 : Verify TDE in XCAP", 4);
                QITestResult QIValidationPara14 = new QITestResult("TD_8_3_35 : Verify TDS in XCAP", 5);
                // Only the earliest 0x31 match is reported, because Find stops at the first hit.
                var CAPmsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == 0x31);
                if (CAPmsg == null)
                {
                    QIValidationPara1.UpdateTestResult(TestResult.NR);
                    QIValidationPara1.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(QIValidationPara1);
                    var GRQmsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == 0x32);
                    if (GRQmsg != null)
                    {
                        QIValidationPara2.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(GRQmsg.dStartTime));
                        // A reply of any type is returned here; the type test below decides
                        // between the XCAP checks and NA.
                        var responsemsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GRQmsg, MsgDecodedEnum.GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT);
                        if (responsemsg != null)
                        {
                            if (responsemsg.msgType == MsgType.XCAP)
                            {
                                QIValidationPara2.UpdateTestResult(TestResult.NR);
                                QIValidationPara2.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(responsemsg.dStartTime));
                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(QIValidationPara11, responsemsg, 0, MsgDecodedEnum.HEADER, ByteInd.BYTE_0);
                                qITest.AddTest(QIValidationPara11);

                                ObjComm.objhelper.VerifyXCAP(QIValidationPara12, responsemsg, -1, 1, -1, -1);
                                qITest.AddTest(QIValidationPara12);
                                // Worked case: an element value of 1 leads to expected TDE 1 and
                                // TDS 2 below, while a value of 0 or an absent element leads to 0
                                // and 0.
                                TeldeVio.QIMsgElement elem = ObjComm.objhelper.GetQIdecodedElement(responsemsg.iMsgElements, MsgDecodedEnum.XCAP_TPx_PRE_SRC_ON);
                                if (elem != null && elem.ParamValue == 1)
                                {
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara13, responsemsg, -1, -1, 1, -1);
                                    qITest.AddTest(QIValidationPara13);
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara14, responsemsg, -1, -1, -1, 2);
                                    qITest.AddTest(QIValidationPara14);
                                }
                                else
                                {
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara13, responsemsg, -1, -1, 0, -1);
                                    qITest.AddTest(QIValidationPara13);
                                    ObjComm.objhelper.VerifyXCAP(QIValidationPara14, responsemsg, -1, -1, -1, 0);
                                    qITest.AddTest(QIValidationPara14);
                                }
                            }
                            else
                            {
                                // A non-XCAP reply gives NA but still maps the reply packet's
                                // timing just below.
                                QIValidationPara2.UpdateTestResult(TestResult.NA);
                                QIValidationPara2.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(GRQmsg.dStartTime));
                            }
                            ModuleHelper.Map_TestResult_Index_Timing(QIValidationPara2, responsemsg.GlobalPktIndex, responsemsg.dStartTime, responsemsg.dStopTime);
                            qITest.AddTest(QIValidationPara2);
                        }
                        else
                        {
                            // Without a reply, the request packet's index and times are attached
                            // to the INV sub-result.
                            QIValidationPara2.UpdateTestResult(TestResult.INV);
                            QIValidationPara2.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(GRQmsg.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(QIValidationPara2, GRQmsg.GlobalPktIndex, GRQmsg.dStartTime, GRQmsg.dStopTime);
                            qITest.AddTest(QIValidationPara2);
                        }
                    }
                    else
                    {
                        QIValidationPara2.UpdateTestResult(TestResult.INV);
                        QIValidationPara2.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(QIValidationPara2);
                    }
                }
                else
                {
                    QIValidationPara1.UpdateTestResult(TestResult.INV);
                    QIValidationPara1.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(CAPmsg.dStartTime));
                    ModuleHelper.Map_TestResult_Index_Timing(QIValidationPara1, CAPmsg.GlobalPktIndex, CAPmsg.dStartTime, CAPmsg.dStopTime);
                    qITest.AddTest(QIValidationPara1);
                }

            }
            catch (Exception ex)
            {
                // Exceptions end validation early and are logged with the test id; sub-results
                // added before the exception are kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return validationkey;
        }
        /// <summary>
        /// Same two expected entries as the sibling class, with the request first and the XCAP
        /// reply second.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lst = new List<StatusMessageElement>();

            StatusMessageElement elements = new StatusMessageElement(
                MsgType.GeneralRequest, false, 1, MsgDecodedEnum.GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT);
            elements.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            elements.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            lst.Add(elements);

            elements = new StatusMessageElement(
                MsgType.XCAP, false, 2, MsgDecodedEnum.GRQCAP_PTX_SUPPORTS_EXTENDED_NFC_DP_PROT);
            elements.strReceivedExpData = "BSUT sent XCAP packet.";
            elements.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            lst.Add(elements);
            return new StatusMessage(lst, 2);
        }
    }
}
