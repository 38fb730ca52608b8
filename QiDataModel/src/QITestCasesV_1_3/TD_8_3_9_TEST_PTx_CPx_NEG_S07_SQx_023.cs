/*
 * Runs a negative test in which the tester sends a Specific Request packet with request field 0xFE
 * and one random data byte, then rates the receiver's reply. ExecuteTestcase starts the service,
 * assembles the payload, starts the long-coil section, prompts a coil swap, waits for the packet
 * and stores the capture in qIvalidationhelpers. ValidateTest rates the first stored capture and
 * appends two sub-results to the case result. The first is for finding the packet after a
 * Configuration packet; the second is for the reply, where NAK passes and ACK, CR or XCR fail.
 * Without a prior ExecuteTestcase the list is empty and the case ends inconclusive.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_023 : iTestCase
    {
        /// <summary>
        /// Communication object shared by both phases. Execution uses it for the service, section
        /// and prompts; validation uses its objhelper for decoding and message lookups.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        /// <summary>
        /// Captures added during execution. Only the one at index 0 is validated, so any appended
        /// afterwards are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }

        /// <summary>
        /// The capture list begins empty, so validation sees Count 0 until a selected case has run.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_023()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region execute

        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Start_Service and Stop_Service wrap the run with the test id, and the stop runs even
            // for an unselected case.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // Packets are sent and a capture stored only when the case is selected.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> ipdata = new List<byte>();
                // The payload is the SRQ bytes from EnumDecodeV_1_3, then the request field 0xFE,
                // then the first byte of getrandomData(1); that is two bytes beyond the SRQ
                // prefix.
                ipdata = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                ipdata.Add(0xFE);
                ipdata.Add(ObjComm.objhelper.getrandomData(1)[0]);

                // Starts the v1.3 section on the long coil, with the CFG window timeout cast to
                // int, and passes along the payload.
                ObjComm.StartTestCase_V_1_3((int)SectionTimeouts.CFG_Window, CoilType.LONGCOIL, SectionID.SECTIONFORQI13, false, true, ipdata);
                // The operator is prompted to remove the tester coil, WaitFor(500) pauses, and
                // then the operator is prompted to place the long coil.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.Tester_Coil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.LONGCOIL, true, true);


                // Waits, at most for the one-minute delay, for the Specific Request described in
                // AddStatusMsgs. The resulting messages are then stored with no compliance subtest
                // on the long coil.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.LONGCOIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retval;
        }

        #endregion execute

        #region Validte 
        /// <summary>
        /// Nothing is evaluated in manual mode.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the result object's TestResult back through UpdateTestResult after
                    // the sub-tests have been appended.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no stored capture, the case is set INCONCLUSIVE and told to verify the
                    // setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }

        /// <summary>
        /// validates if response for the packets is NACK
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Appends sub-result 1 for the packet and sub-result 2 for its reply; only sub-result
            // 1 is appended when no packet qualifies.
            bool retval = false;
            try
            {
                QITestResult vtstres_1 = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult vtstres_2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);
                
                QIMsg sreqmsg = null;
                // Walks the Specific Request messages in capture order and stops at the first
                // whose SrqData decodes to 0xFE and that has a base Configuration message before
                // its index. Others are skipped.
                var sreqmsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);
                foreach (var msg in sreqmsgs)
                {
                    QIMsgElement qibitmsg = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.SrqData);
                    if (qibitmsg.DecodedVal == 0xFE)
                    {
                        QIMsg cfgmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.BASE, 0, msg.iMsgInd);
                        if (cfgmsg != null && cfgmsg.msgType == MsgType.Configuration)
                        {
                            sreqmsg = msg;
                            break;
                        }
                    }
                }

                if (sreqmsg != null)
                {
                    // The 0xFE request field passes sub-result 1, and the description reports
                    // ParamValue in hex with the observed start time in microseconds.
                    QIMsgElement qibitmsg = ObjComm.objhelper.GetQIdecodedElement(sreqmsg.iMsgElements, MsgDecodedEnum.SrqData);
                    if (qibitmsg.DecodedVal == 0xFE)
                    {
                        vtstres_1.UpdateTestResult(TestResult.PASS);
                        vtstres_1.UpdateTestDesc( "Tester sent SRQ/prop data packet with request field as 0x" + qibitmsg.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(sreqmsg.dStartTime, Units.MICRO) );
                    }
                    else
                    {
                        vtstres_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        vtstres_1.UpdateTestDesc("Tester unable to send SRQ/prop data packet.");
                    }
                    // Associates sub-result 1 with the packet's global index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(vtstres_1, sreqmsg.GlobalPktIndex, sreqmsg.dStartTime, sreqmsg.dStopTime);
                    // Repeats the selection loop's Configuration lookup and appends a note on
                    // whether that message precedes the packet.
                    QIMsg prevtmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.BASE, 0, sreqmsg.iMsgInd);
                    if (prevtmsg.msgType == MsgType.Configuration)
                        vtstres_1.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        vtstres_1.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");
                  
                    qITest.AddTest(vtstres_1);
                    if (sreqmsg != null)
                    {
                        // Sub-result 2 follows the reply found by GetQImessageResponse, and the
                        // reply's type name is appended. For instance, an XCR reply yields FAIL
                        // and "Response for SRQ/prop packet is XCR", while a NAK yields PASS.
                        QIMsg responsemsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, sreqmsg);
                        if (responsemsg != null)
                        {
                            if (responsemsg.msgType == MsgType.NAK)
                                vtstres_2.UpdateTestResult(TestResult.PASS);
                            else if (responsemsg.msgType == MsgType.ACK || responsemsg.msgType == MsgType.CR || responsemsg.msgType == MsgType.XCR)
                                vtstres_2.UpdateTestResult(TestResult.FAIL);
                            else
                                vtstres_2.UpdateTestResult(TestResult.INCONCLUSIVE);

                            vtstres_2.UpdateTestDesc("Response for SRQ/prop packet is " + responsemsg.msgType );
                            ModuleHelper.Map_TestResult_Index_Timing(vtstres_2, responsemsg.GlobalPktIndex, responsemsg.dStartTime, responsemsg.dStopTime);
                        }
                        else
                        {
                            // If no reply is found, sub-result 2 is inconclusive.
                            vtstres_2.UpdateTestResult(TestResult.INCONCLUSIVE);
                            vtstres_2.UpdateTestDesc( "No response was generated for SRQ/prop packet, verify the setup and rerun" );
                        }
                    }
                    else

                    {
                        vtstres_2.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        vtstres_2.UpdateTestResult(TestResult.INCONCLUSIVE);
                    }
                    qITest.AddTest(vtstres_2);
                }
                else
                {
                    // When no packet qualifies, only sub-result 1 is added, marked inconclusive.
                    vtstres_1.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    vtstres_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITest.AddTest(vtstres_1);
                }
            }
            catch (Exception ex)
            {
                // An exception ends validation early: it is logged with the test id and swallowed,
                // and sub-results added before it remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUGMODE_CASE, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// Builds the single-element expectation for waitforvalidMsgs: a Specific Request with the
        /// operator texts for received and not yet received, and the count 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstmsgtelem = new List<StatusMessageElement>();
            StatusMessageElement stelem = new StatusMessageElement(MsgType.SpecificRequest);

            stelem.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            stelem.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            lstmsgtelem.Add(stelem);
            return new StatusMessage(lstmsgtelem, 1);
        }
        #endregion Validte 
    }
}
