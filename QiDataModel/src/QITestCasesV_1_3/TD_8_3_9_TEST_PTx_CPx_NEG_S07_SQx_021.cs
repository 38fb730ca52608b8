/*
 * Runs a negative test in which the tester sends a Specific Request packet with request field 0xFC
 * and one random data byte, then judges how the receiver answers. ExecuteTestcase starts the
 * service, builds that payload, starts the section on the long coil, prompts the operator to swap
 * coils, waits for the packet and stores the captured messages in qIvalidationhelpers.
 * ValidateTest then reads the first stored capture and adds two sub-results to the case's result
 * object. The first covers the packet being found after a Configuration packet. The second covers
 * the reply: NAK passes, while ACK, CR or XCR fail. ExecuteTestcase has to run first; with no
 * capture, ValidateTest marks the case inconclusive.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_021 : iTestCase
    {
        /// <summary>
        /// Tester communication object from GetTesterCommCfgObject. Execution uses it to start and
        /// stop the service and drive the section, and validation uses its objhelper to decode and
        /// look up captured packets.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        /// <summary>
        /// Captures added by ExecuteTestcase. ValidateTest reads only the element at index 0, so
        /// any later capture appended here is not judged.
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
        /// Starts with an empty capture list, so ValidateTest sees Count 0 until ExecuteTestcase
        /// adds a capture.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_021()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region execute

        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Start_Service and Stop_Service bracket the run with the test id, and Stop_Service
            // runs whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // Only a selected case sends packets and records a capture; an unselected one leaves
            // qIvalidationhelpers empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> ipdata = new List<byte>();
                // The payload is the bytes EnumDecodeV_1_3 returns for SRQ, then the request field
                // 0xFC, then the first byte from getrandomData(1). Its length is therefore the SRQ
                // prefix length plus two.
                ipdata = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                ipdata.Add(0xFC);
                ipdata.Add(ObjComm.objhelper.getrandomData(1)[0]);

                // Starts the v1.3 section on the long coil, with the CFG window timeout cast to
                // int, and hands over the payload to send.
                ObjComm.StartTestCase_V_1_3((int)SectionTimeouts.CFG_Window, CoilType.LONGCOIL, SectionID.SECTIONFORQI13, false, true, ipdata);
                // The operator is prompted to remove the tester coil, WaitFor(500) pauses, and
                // then the operator is prompted to place the long coil.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.Tester_Coil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.LONGCOIL, true, true);


                // Blocks until the Specific Request described by AddStatusMsgs is seen or the
                // one-minute delay runs out. The messages from Getupdatedmsgs are then wrapped
                // with no compliance subtest on the long coil.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.LONGCOIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retval;
        }

        #endregion execute

        #region Validte 
        /// <summary>
        /// In manual mode nothing is evaluated and the result object is left as it is.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the result object's own TestResult back through UpdateTestResult
                    // after the sub-tests have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture stored, the whole case becomes INCONCLUSIVE with a setup
                    // hint.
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
            // Builds sub-results numbered 1 and 2 and appends them to qITest; when no qualifying
            // packet exists, only sub-result 1 is added.
            bool retval = false;
            try
            {
                QITestResult vtstres_1 = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult vtstres_2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);

                QIMsg sreqmsg = null;
                // Selects the first Specific Request, in capture order, whose decoded SrqData
                // equals 0xFC and for which GetPrevQImessage finds a base Configuration message
                // before its index. Packets with another request value, or with no such
                // Configuration message, are skipped.
                var sreqmsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);
                foreach (var msg in sreqmsgs)
                {
                    QIMsgElement qibitmsg = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.SrqData);
                    if (qibitmsg.DecodedVal == 0xFC)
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
                    // A matching request field passes sub-result 1. The description shows
                    // ParamValue in hex and the start time formatted in microseconds.
                    QIMsgElement qibitmsg = ObjComm.objhelper.GetQIdecodedElement(sreqmsg.iMsgElements, MsgDecodedEnum.SrqData);
                    if (qibitmsg.DecodedVal == 0xFC)
                    {
                        vtstres_1.UpdateTestResult(TestResult.PASS);
                        vtstres_1.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + qibitmsg.ParamValue.ToString("X")
                            + " at " + ModuleHelper.FormatTime(sreqmsg.dStartTime, Units.MICRO));
                    }
                    else
                    {
                        vtstres_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        vtstres_1.UpdateTestDesc("Tester unable to send SRQ/prop data packet" );
                    }
                    // Ties sub-result 1 to the packet's global index and its start and stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(vtstres_1, sreqmsg.GlobalPktIndex, sreqmsg.dStartTime, sreqmsg.dStopTime);
                    // Repeats the Configuration lookup used during selection and appends a note on
                    // whether that message precedes the packet.
                    QIMsg prevtmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.BASE, 0, sreqmsg.iMsgInd);
                    if (prevtmsg.msgType==MsgType.Configuration)
                    vtstres_1.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        vtstres_1.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");
                    qITest.AddTest(vtstres_1);
                    if (sreqmsg != null)
                    {
                        // GetQImessageResponse finds the receiver's reply to the chosen packet.
                        // The enum name of its type goes into the description; for example, an ACK
                        // reply gives FAIL with "Response for SRQ/prop packet is ACK". Any type
                        // other than NAK, ACK, CR or XCR is inconclusive.
                        QIMsg responsemsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, sreqmsg);
                        if (responsemsg != null)
                        {
                            if (responsemsg.msgType == MsgType.NAK)
                                vtstres_2.UpdateTestResult(TestResult.PASS);
                            else if (responsemsg.msgType == MsgType.ACK || responsemsg.msgType == MsgType.CR || responsemsg.msgType == MsgType.XCR)
                                vtstres_2.UpdateTestResult(TestResult.FAIL);
                            else
                                vtstres_2.UpdateTestResult(TestResult.INCONCLUSIVE);
                            vtstres_2.UpdateTestDesc("Response for SRQ/prop packet is " + responsemsg.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(vtstres_2, responsemsg.GlobalPktIndex, responsemsg.dStartTime, responsemsg.dStopTime);
                        }
                        else
                        {
                            // When no reply is found, sub-result 2 is inconclusive rather than
                            // failed.
                            vtstres_2.UpdateTestResult(TestResult.INCONCLUSIVE);
                            vtstres_2.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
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
                    // With no qualifying packet, only sub-result 1 is recorded, as inconclusive.
                    vtstres_1.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    vtstres_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITest.AddTest(vtstres_1);
                }
            }
            catch (Exception ex)
            {
                // An exception is written to the debug log with the test id and then swallowed, so
                // sub-results already added to qITest remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUGMODE_CASE, testCase.TestId+ "  --> ValidateTest()"+ex);
            }
            return retval;
        }

        /// <summary>
        /// Builds the expectation for waitforvalidMsgs: one Specific Request element with the
        /// operator texts for received and not yet received, passed to StatusMessage with the count
        /// 1.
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
