/*
 * Runs one tester scenario and grades the captured message log. The tester is configured with the
 * bytes EnumDecodeV_1_3 returns for SRQ, followed by 0x03 and 0x04. ExecuteTestcase drives the
 * tester session and appends the captured messages to qIvalidationhelpers as a QIvalidationhelper.
 * ValidateTest grades the first stored capture and adds two sub-results to the case's
 * QITestResult: one for finding a qualifying SR packet after a CFG_S, one for the response to it.
 * ExecuteTestcase must run before ValidateTest; otherwise no capture exists and the case is marked
 * INVALID.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The harness must set testCase before calling ExecuteTestcase or ValidateTest, because both
    /// dereference it without a null check.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_004 : iTestCase
    {
        
        #region Properties
        /// <summary>
        /// ExecuteTestcase reads TestId and m_IsSelected from this object, and ValidateTest writes
        /// sub-results and descriptions into its TestResultObject.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// The constructor fills this from GetTesterCommCfgObject(false); assigning it replaces the
        /// object used by every later call.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Each selected run of ExecuteTestcase appends one entry, but ValidateTest only reads the
        /// entry at index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Private Members
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Public Members
        /// <summary>
        /// Starting with an empty list lets ValidateTest check Count without a null check when no
        /// run has happened.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// The service is opened for this TestId and closed afterwards; the capture runs only for a
        /// selected case. The returned flag stays false, so the outcome is available only through
        /// ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false; ;

            ObjComm.Start_Service(testCase.TestId.ToString(), null, false,95);

            if (testCase.TestResultObject.m_IsSelected)
            {

                // The empty list made here is replaced by the list EnumDecodeV_1_3 returns, and
                // 0x03 then 0x04 are appended after those bytes.
                List<byte> enableCFGStrp = new List<byte> { };
                enableCFGStrp = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                enableCFGStrp.Add(0x03);
                enableCFGStrp.Add(0x04);
                // The tester is configured with the assembled payload before the operator prompts,
                // so the payload is in place when the DUT is placed.
                ObjComm.StartTestCase_V_1_3(09, CoilType.GIFW_A11, SectionID.VII8_3_9, false, true, enableCFGStrp);

                // The operator places the DUT (coil type A11) and, after WaitFor(500), adjusts the
                // coil (GIFW_A11).
                ObjComm.Pol_UserInteractions(TestAction.PLACE_DUT, CoilType.A11, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.GIFW_A11, true, true);
                // This blocks until the AddStatusMsgs condition is met or the one-minute delay
                // runs out. The messages gathered by then are stored in either case, so a run
                // without the SR packet still produces a capture.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper
                                        (ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE
                                        , CoilType.GIFW_A11));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bRet;

        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise only the first capture
        /// is graded, and a missing capture makes the whole case INVALID with a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The aggregate result, read after the sub-results were added, is passed back
                    // through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRet;

        }

        /// <summary>
        /// Adds one or two sub-results to qITest. Any exception is written to the protocol debug
        /// log and swallowed, so sub-results added before it stay and false is returned.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            try
            {
                QITestResult QITest_Req_Rsp1 = new QITestResult("TD_8_3_9 : Verify Specific Request/fsk packet", 1);
                QITestResult QITest_Req_Rsp2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/fsk packet", 2);
                QIMsg SrqPkt = null;
                // All SR messages are candidates, in log order. The loop keeps the first one whose
                // specific-request field decodes to 0x03 and command code to 0x01, and whose
                // previous-message lookup from its index returns a CFG_S. For example, if SR
                // packets sit at indexes 12 and 40 and only the one at 40 matches both fields and
                // follows a CFG_S, SrqPkt is the packet at 40.
                List<QIMsg> LstSrqPkts = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SR);
                foreach (QIMsg PktObj in LstSrqPkts)
                {
                    var QISrqPktevndata = ObjComm.objhelper.GetQIdecodedElement(PktObj.iMsgElements, MsgDecodedEnum.SR_EV_Specific_Request);
                    var FskClearCode = ObjComm.objhelper.GetQIdecodedElement(PktObj.iMsgElements, MsgDecodedEnum.SQX_SR_Command_code);
                    // Packets whose fields did not decode return null and are skipped instead of
                    // throwing.
                    if (QISrqPktevndata != null && QISrqPktevndata.DecodedVal == 0x03 && FskClearCode != null && FskClearCode.DecodedVal == 0x01)
                    {

                        var QIPreSrq = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_S, MsgCategory.POWER_CONTROL, 0, PktObj.iMsgInd);
                        if (QIPreSrq != null && QIPreSrq.msgType == MsgType.CFG_S)
                        {
                            SrqPkt = PktObj;
                            break;
                        }
                    }
                }
                // A packet chosen by the loop already meets the same field conditions, so it takes
                // the PASS branch below.
                if (SrqPkt != null)//tester sent SRQ/FSK packet
                {
                    var QISrqPktEvSpecificReq = ObjComm.objhelper.GetQIdecodedElement(SrqPkt.iMsgElements, MsgDecodedEnum.SR_EV_Specific_Request);
                    var FskClearCode = ObjComm.objhelper.GetQIdecodedElement(SrqPkt.iMsgElements, MsgDecodedEnum.SQX_SR_Command_code);
                    if (QISrqPktEvSpecificReq!=null && QISrqPktEvSpecificReq.DecodedVal == 0x03 && FskClearCode != null && FskClearCode.DecodedVal == 0x01)
                    {
                        QITest_Req_Rsp1.UpdateTestResult(TestResult.PASS);
                        // The reported payload is the command-code element's ParamValue in hex,
                        // with the packet start time formatted to milliseconds.
                        QITest_Req_Rsp1.UpdateTestDesc("Tester sent SRQ/fsk data packet with payload as 0x" + FskClearCode.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(SrqPkt.dStartTime, Units.MILLISEC_HHMMSSFFF));
                    }
                    else
                    {
                        QITest_Req_Rsp1.UpdateTestResult(TestResult.INVALID);
                        QITest_Req_Rsp1.UpdateTestDesc("Tester unable to send SRQ/fsk data packet");
                    }
                    // Links sub-result 1 to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(QITest_Req_Rsp1, SrqPkt.GlobalPktIndex, SrqPkt.dStartTime, SrqPkt.dStopTime);
                    var QIPktSrq = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_S, MsgCategory.POWER_CONTROL, 0, SrqPkt.iMsgInd);
                    // Adds a second description saying whether a CFG_S comes right before the
                    // packet, using the same lookup as the search loop.
                    if (QIPktSrq.msgType == MsgType.CFG_S)//Tester Sent SRQ packet right after cfg/S
                        QITest_Req_Rsp1.UpdateTestDesc("SRQ/fsk data packet is sent next immediate to CFG/ep packet");
                    else
                        QITest_Req_Rsp1.UpdateTestDesc("SRQ/fsk data packet is not sent next immediate to CFG/ep packet");

                    qITest.AddTest(QITest_Req_Rsp1);
                    //SRQ
                    if (SrqPkt != null)
                    {
                        // Searches the captured log for the reply to SrqPkt, passing
                        // PROPRIETARY_2o_0x29 as the decoded-element key.
                        var QISrqPktEvRsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqPkt, MsgDecodedEnum.PROPRIETARY_2o_0x29);
                        if (QISrqPktEvRsp != null)
                        {
                            // The message type is compared as an integer with BV_DataMask values.
                            // c_ND_WITH_CE gives PASS; c_ND_WITHOUT_CE, c_DRV or
                            // c_ND_WITH_CE_SRQOC gives FAIL; any other value gives INVALID.
                            if ((int)QISrqPktEvRsp.msgType == (int)BV_DataMask.c_ND_WITH_CE)//success criteria
                                QITest_Req_Rsp2.UpdateTestResult(TestResult.PASS);
                            else if ((int)QISrqPktEvRsp.msgType == (int)BV_DataMask.c_ND_WITHOUT_CE || (int)QISrqPktEvRsp.msgType == (int)BV_DataMask.c_DRV || (int)QISrqPktEvRsp.msgType == (int)BV_DataMask.c_ND_WITH_CE_SRQOC)
                                QITest_Req_Rsp2.UpdateTestResult(TestResult.FAIL);
                            else
                                QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);

                            QITest_Req_Rsp2.UpdateTestDesc("Response for SRQ/fsk packet is " + QISrqPktEvRsp.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(QITest_Req_Rsp2, QISrqPktEvRsp.GlobalPktIndex, QISrqPktEvRsp.dStartTime, QISrqPktEvRsp.dStopTime);
                        }
                        else
                        {
                            // Without a reply the second sub-result is INVALID, with a setup hint.
                            QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);
                            QITest_Req_Rsp2.UpdateTestDesc("No response was generated for SRQ/fsk packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        QITest_Req_Rsp2.UpdateTestDesc("Tester unable to send SRQ/fsk packet ,Verify the setup and rerun");
                        QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);
                    }
                    qITest.AddTest(QITest_Req_Rsp2);
                }
                else
                {
                    // With no qualifying packet only sub-result 1 is added, as INVALID, and no
                    // reply is graded.
                    QITest_Req_Rsp1.UpdateTestDesc("Tester unable to send SRQ/fsk data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    QITest_Req_Rsp1.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(QITest_Req_Rsp1);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, with the TestId, and is not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.PROTOCOL, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;

        }

        /// <summary>
        /// Builds the wait condition for waitforvalidMsgs: one expected SR message with
        /// SQX_SR_Command_code decoded, plus the texts shown to the operator before and after it
        /// arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> lstStatusItems = new List<StatusMessageElement>();

            StatusMessageElement msgItem = new StatusMessageElement(MsgType.SR, false, 1, MsgDecodedEnum.SQX_SR_Command_code);
            msgItem.strReceivedExpData = "Tester sent SRQ/FSK data packet.";
            msgItem.strNotreceivedExpData = "Tester yet to send SRQ/FSK data packet, please adjust the coil!";
            lstStatusItems.Add(msgItem);
            StatusMessage objStatusMessage = new StatusMessage(lstStatusItems, 1);
            return objStatusMessage;

        }





        #endregion
    }
}
