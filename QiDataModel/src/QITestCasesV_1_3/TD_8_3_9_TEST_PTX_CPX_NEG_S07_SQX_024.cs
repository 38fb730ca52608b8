/*
 * Runs one automated Qi tester scenario in which the tester is set to send an SRQ/Prop data packet
 * with request field 0xFF, then checks the captured traffic for that packet and its reply.
 * ExecuteTestcase starts the service and builds the packet payload. It prompts the operator to
 * place and then remove the primary coil, waits for the traffic described by AddStatusMsgs, and
 * stores the captured messages as a QIvalidationhelper. ValidateTest must run afterwards. It reads
 * the first stored capture, and its two-argument overload adds a packet sub-result and, when the
 * packet is found, a response sub-result to the test's QITestResult.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Every method dereferences testCase without a null check, so the caller must assign it before
    /// ExecuteTestcase or ValidateTest runs.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_024 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run. ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_024()
        {
            // The tester link comes from QI_TesterCommCfg.GetTesterCommCfgObject. The public
            // ObjComm setter can replace it before a run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Result = false;
            // The service is started before the selection check and stopped at the end. It is
            // therefore started and stopped even when the test is not selected and nothing is
            // sent.
            ObjComm.Start_Service(testCase.TestId.ToString(), null,false,95);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> bytelist = new List<byte>();
                // Payload order is the SRQ prefix from EnumDecodeV_1_3, then the 0xFF request byte
                // that ValidateTest later searches for, then one byte from getrandomData(1).
                bytelist = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                bytelist.Add(0xff);
                bytelist.Add(ObjComm.objhelper.getrandomData(1)[0]);
                // Loads the payload into the tester for section CfgSentPwrTransferPhase_Idle on
                // the primary coil, before any coil prompt is shown.
                ObjComm.StartTestCase_V_1_3(9, CoilType.PRI, SectionID.CfgSentPwrTransferPhase_Idle, true, true, bytelist);
                // The operator is asked to place the coil, then WaitFor(500) pauses, and then the
                // operator is asked to remove the primary coil.
                ObjComm.Pol_UserInteractions(TestAction.TestStart_PlaceCoil, CoilType.NONE);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestStop_RemoveCoil, CoilType.PRI);
                // Waits using the expectation built by AddStatusMsgs, with 10, the one-minute
                // delay from QITimingParameters and the current iFWmsupdateCount. Whatever
                // Getupdatedmsgs returns afterwards is stored, whether or not the packet was seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRI));
            }   
            // Reached on both the selected and unselected paths, so this Stop_Service pairs with
            // the Start_Service above unless an earlier call throws.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return Result;
        }
        public bool ValidateTest()
        {
            bool bReturn = false;
            // Only automatic mode is evaluated. In manual mode the result object is left untouched
            // and false is returned.
            if (ModuleHelper.IsManualMode == false)
            {
                // An empty list means ExecuteTestcase did not run or the test was not selected. In
                // that case the whole test is failed with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked, even if ExecuteTestcase ran several
                    // times. Sub-results go into testCase.TestResultObject, which is then updated
                    // with its own TestResult.
                    bReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Adds either one failing sub-result (no matching packet) or two sub-results (packet check
        /// and response check) to qITest. An exception stops further checks but leaves any
        /// sub-results already added in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bReturn = false;
            try
            {
                QITestResult qiStatus = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult qiExpectedTimeline = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);
                QIMsg SRQmsg = null;
                // Keeps the first SRQ/Prop message, in captured order, whose request field decodes
                // to 0xFF and whose preceding data message is a Phase_Up_ID. A 0xFF packet that
                // follows another data type is skipped and the search goes on.
                var qiSSRQQmsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Comm_SRQ_Prop);
                foreach (var qmsg in qiSSRQQmsgs)
                {
                    var val = ObjComm.objhelper.GetQIdecodedElement(qmsg.iMsgElements, MsgDecodedEnum.SRQ_Prop_Request);
                    if (val.DecodedVal == 0xFF)
                    {
                        var prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Phase_Up_ID, MsgCategory.Data, 0, qmsg.iMsgInd);
                        // The null-conditional makes a missing previous message count as no match
                        // instead of throwing.
                        if (prevmsg?.msgType == MsgType.Phase_Up_ID)
                        {
                            SRQmsg = qmsg;
                            break;
                        }
                    }
                }
                if (SRQmsg != null)
                {
                    // Re-decodes the chosen packet. The PASS text prints ParamValue in hex (for
                    // example 255 becomes FF) and the packet start time in milliseconds.
                    var val = ObjComm.objhelper.GetQIdecodedElement(SRQmsg.iMsgElements, MsgDecodedEnum.SRQ_Prop_Request);
                    if (val.DecodedVal == 0xFF)
                    {
                        qiStatus.UpdateTestResult(TestResult.PASS);
                        qiStatus.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x"+  val.ParamValue.ToString("X")  +  " at " + ModuleHelper.FormatTime(SRQmsg.dStartTime, Units.MS));
                    }
                    else
                    {
                        qiStatus.UpdateTestResult(TestResult.FAIL);
                        qiStatus.UpdateTestDesc("Tester unable to send SRQ/prop data packet.");
                    }
                    // Links this sub-result to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(qiStatus, SRQmsg.GlobalPktIndex, SRQmsg.dStartTime,
                                                            SRQmsg.dStopTime);
                    // Repeats the preceding-message lookup to add a note on whether the packet
                    // directly followed the Phase_Up_ID message.
                    var prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Phase_Up_ID, MsgCategory.Data, 0, SRQmsg.iMsgInd);
                    if (prevmsg.msgType == MsgType.Phase_Up_ID)
                        qiStatus.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        qiStatus.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");
                    qITest.AddTest(qiStatus);
                    if (SRQmsg != null)
                    {
                        // Looks up the tester's reply to the chosen packet through the
                        // FOD_inaccurate_power_delivery decoded element.
                        var Resmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SRQmsg, MsgDecodedEnum.FOD_inaccurate_power_delivery);
                        if (Resmsg != null)
                        {
                            // The reply type is compared as an int. 0xffe9 gives PASS; 0xffff,
                            // 0xffe7 or 0xffe8 give DONE; any other type gives FAIL. The type name
                            // is then written into the description.
                            if ((int)Resmsg.msgType == 0xffe9)
                                qiExpectedTimeline.UpdateTestResult(TestResult.PASS);
                            else if ((int)Resmsg.msgType == 0xffff || (int)Resmsg.msgType == 0xffe7 || (int)Resmsg.msgType == 0xffe8)
                                qiExpectedTimeline.UpdateTestResult(TestResult.DONE);
                            else
                                qiExpectedTimeline.UpdateTestResult(TestResult.FAIL);
                            qiExpectedTimeline.UpdateTestDesc("Response for SRQ/prop packet is " + Resmsg.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(qiExpectedTimeline, Resmsg.GlobalPktIndex, Resmsg.dStartTime,
                                                        Resmsg.dStopTime);
                        }
                        else
                        {
                            // A missing reply fails only the response check; the packet check
                            // above keeps its own result.
                            qiExpectedTimeline.UpdateTestResult(TestResult.FAIL);
                            qiExpectedTimeline.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qiExpectedTimeline.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        qiExpectedTimeline.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(qiExpectedTimeline);

                }
                else
                {
                    // With no matching packet, only this failing packet check is added and no
                    // response check is reported.
                    qiStatus.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qiStatus.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qiStatus);
                }
            }
            catch (Exception ex)
            {
                // The log line carries the test id and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMsg, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return bReturn;
        }
        /// <summary>
        /// Builds the single expectation that ExecuteTestcase passes to waitforvalidMsgs: an
        /// SRQ/Prop message at depth L_1 decoded by SRQ_Prop_Parameter. It carries one text for
        /// when the packet arrives and another asking the operator to adjust the coil while it has
        /// not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> qiStatusElements = new List<StatusMessageElement>();

            StatusMessageElement phaseIDNegot = new StatusMessageElement(MsgType.Comm_SRQ_Prop, false, (int)Depth.L_1, MsgDecodedEnum.SRQ_Prop_Parameter);
            phaseIDNegot.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            phaseIDNegot.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            qiStatusElements.Add(phaseIDNegot);

            // Both the element and the StatusMessage use depth L_1.
            return new StatusMessage(qiStatusElements, (int)Depth.L_1);
        }
    }
}
