/*
 * Runs one automated Qi tester scenario in which the tester is set to send a FOD packet with
 * request 0x01 and version 0x6f, then checks the captured traffic for that packet and its reply.
 * ExecuteTestcase starts the service and builds the payload. It prompts the operator to place and
 * remove the primary coil, waits for the FOD traffic described by AddStatusMsgs, and stores the
 * captured messages. ValidateTest runs afterwards and takes the first stored capture. It adds a
 * packet sub-result and, when the packet is found, a response sub-result to the test's
 * QITestResult.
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
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_025 : iTestCase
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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_025()
        {
            // The tester link comes from QI_TesterCommCfg.GetTesterCommCfgObject. The public
            // ObjComm setter can replace it before a run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Result = false;
            // The service is started before the selection check and stopped at the end, so both
            // happen even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> bytelist = new List<byte>();
                // Payload order is the FOD prefix from EnumDecodeV_1_3, then 0x01 and 0x6f.
                // ValidateTest later checks these two bytes as FOD_Request and FOD_Version.
                bytelist = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.FOD);
                bytelist.Add(0x01);
                bytelist.Add(0x6f);
                // Loads the payload into the tester for section CfgSentPwrTransferPhase_Idle on
                // the primary coil, before the coil prompts.
                ObjComm.StartTestCase_V_1_3(9, CoilType.PRI, SectionID.CfgSentPwrTransferPhase_Idle, true, true,
                    bytelist);
                ObjComm.Pol_UserInteractions(TestAction.TestStart_PlaceCoil, CoilType.NONE);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestStop_RemoveCoil, CoilType.PRI);
                // Waits using the expectation from AddStatusMsgs with the one-minute delay. The
                // messages from Getupdatedmsgs are stored whether or not the packet was seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay,ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                    ComplianceSubtestEnum.NONE, CoilType.PRI));
            }
            // Reached on both paths, so Stop_Service pairs with the Start_Service above unless an
            // earlier call throws.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return Result;
        }
        public bool ValidateTest()
        {
            bool bReturn = false;
            // Only automatic mode is evaluated. Manual mode returns false without touching the
            // result.
            if (ModuleHelper.IsManualMode == false)
            {
                // An empty list means no capture was made, so the whole test fails with a setup
                // hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked. Sub-results go into
                    // testCase.TestResultObject, which is then updated with its own TestResult.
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
        /// Adds one failing sub-result when no matching packet exists. Otherwise it adds two
        /// sub-results, numbered 2 (packet) and 3 (response). An exception stops further checks but
        /// keeps sub-results already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bReturn = false;
            try
            {
                QITestResult qiStatus = new QITestResult("TD_8_3_9 : Verify FOD/rf packet", 2);
                QITestResult qiExpectedTimeline = new QITestResult("TD_8_3_9 : Verify the Response of FOD/rf packet", 3);
                QIMsg FODmsg = null;
                // Keeps the first Comm_Accurate_FOD message, in captured order, whose version
                // decodes to 0x6f and whose preceding data message is a Phase_Up_ID. The request
                // field is not compared at this stage.
                var qiFODqimsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Comm_Accurate_FOD);
                foreach (var qmsg in qiFODqimsgs)
                {
                    var val = ObjComm.objhelper.GetQIdecodedElement(qmsg.iMsgElements, MsgDecodedEnum.FOD_Version);
                    if (val.DecodedVal == 0x6f)
                    {
                        var prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Phase_Up_ID, MsgCategory.Data, 0, qmsg.iMsgInd);
                        // The null-conditional makes a missing previous message count as no match
                        // instead of throwing.
                        if (prevmsg?.msgType == MsgType.Phase_Up_ID)
                        {
                            FODmsg = qmsg;
                            break;
                        }
                    }
                }
                if (FODmsg != null)
                {
                    qiStatus.UpdateTestDesc("Tester sent FOD/rf data packet at " + ModuleHelper.FormatTime(FODmsg.dStartTime, Units.MS));
                    // Repeats the preceding-message lookup to add a note on whether the packet
                    // directly followed the Phase_Up_ID message.
                    var prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Phase_Up_ID, MsgCategory.Data, 0, FODmsg.iMsgInd);
                    if (prevmsg.msgType == MsgType.Phase_Up_ID)
                        qiStatus.UpdateTestDesc("FOD/rf is sent next immediate to CFG/ep packet");
                    else
                        qiStatus.UpdateTestDesc("FOD/rf is not sent next immediate to CFG/ep packet");
                    // Links the packet sub-result to the packet's global index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(qiStatus, FODmsg.GlobalPktIndex, FODmsg.dStartTime,
                                                                FODmsg.dStopTime);
                    // PASS needs both fields: request 0x01 and version 0x6f. For example, a found
                    // packet with version 0x6f but request 0x02 is marked FAIL. If this type check
                    // is false, qiStatus is added with no result set here.
                    if (FODmsg?.msgType == MsgType.Comm_Accurate_FOD)
                    {
                        var Request_val = ObjComm.objhelper.GetQIdecodedElement(FODmsg.iMsgElements, MsgDecodedEnum.FOD_Request);
                        var Version_val = ObjComm.objhelper.GetQIdecodedElement(FODmsg.iMsgElements, MsgDecodedEnum.FOD_Version);
                        if (Request_val.DecodedVal == 0x01 && Version_val.DecodedVal == 0x6f)
                        {
                            qiStatus.UpdateTestResult(TestResult.PASS);
                            qiStatus.UpdateTestDesc("Tester sent FOD/rf data packet at " + ModuleHelper.FormatTime(FODmsg.dStartTime, Units.MS));
                        }
                        else
                        {
                            qiStatus.UpdateTestResult(TestResult.FAIL);
                            qiStatus.UpdateTestDesc("Tester unable to send FOD/rf data packet.");
                        }
                    }
                    qITest.AddTest(qiStatus);
                    // Looks up the tester's reply to the chosen packet through the
                    // FOD_inaccurate_power_delivery decoded element.
                    var Resmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, FODmsg, MsgDecodedEnum.FOD_inaccurate_power_delivery);
                    if (Resmsg != null)
                    {
                        // The reply type is compared as an int. 0xffe7 or 0xffe8 give PASS; 0xffff
                        // or 0xffe9 give DONE; any other type gives FAIL. The type name is then
                        // written into the description.
                        if ((int)Resmsg.msgType == 0xffe7 || (int)Resmsg.msgType == 0xffe8)
                            qiExpectedTimeline.UpdateTestResult(TestResult.PASS);
                        else if ((int)Resmsg.msgType == 0xffff || (int)Resmsg.msgType == 0xffe9)
                            qiExpectedTimeline.UpdateTestResult(TestResult.DONE);
                        else
                            qiExpectedTimeline.UpdateTestResult(TestResult.FAIL);
                        qiExpectedTimeline.UpdateTestDesc("Response for FOD/rf packet is " + Resmsg.msgType);
                        ModuleHelper.Map_TestResult_Index_Timing(qiExpectedTimeline, Resmsg.GlobalPktIndex, Resmsg.dStartTime,
                                                    Resmsg.dStopTime);
                    }
                    else
                    {
                        // A missing reply fails only the response check; the packet check keeps
                        // its own result.
                        qiExpectedTimeline.UpdateTestResult(TestResult.FAIL);
                        qiExpectedTimeline.UpdateTestDesc("No response was generated for FOD/rf packet, verify the setup and rerun");
                    }
                    qITest.AddTest(qiExpectedTimeline);
                }
                else
                {
                    // With no matching packet, only this failing packet check is added.
                    qiStatus.UpdateTestDesc("Tester unable to send FOD/rf data packet, Verfy the setup and rerun.");
                    qiStatus.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qiStatus);
                }
            }
            catch (Exception ex)
            {
                // The log line carries the test id and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMsg, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bReturn;
        }
        /// <summary>
        /// Builds the single expectation that ExecuteTestcase passes to waitforvalidMsgs: a
        /// Comm_Accurate_FOD message at depth L_1 decoded by FOD_inaccurate_power_delivery. It
        /// carries one text for arrival and another asking the operator to adjust the coil.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> qiStatusElements = new List<StatusMessageElement>();

            StatusMessageElement phaseIDNegot = new StatusMessageElement(MsgType.Comm_Accurate_FOD, false, (int)Depth.L_1, MsgDecodedEnum.FOD_inaccurate_power_delivery);
            phaseIDNegot.strReceivedExpData = "Tester sent FOD data packet.";
            phaseIDNegot.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil!";
            qiStatusElements.Add(phaseIDNegot);

            return new StatusMessage(qiStatusElements, (int)Depth.L_1);
        }
    }
}
