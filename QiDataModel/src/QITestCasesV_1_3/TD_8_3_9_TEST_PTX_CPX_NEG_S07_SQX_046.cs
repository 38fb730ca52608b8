/*
 * Runs a test case in which the tester sends a packet with a leading byte of 32, a header from
 * getRandomSrqRequest and one random trailing byte. The captured traffic is then graded as a
 * Reserved packet. ExecuteTestcase fills ReservedHeader before it calls AddStatusMsgs, which reads
 * ReservedHeader[0] as the expected Reserved_ID for the wait. ValidateTest uses that same header
 * byte to pick the first captured Reserved-type message with a CFG_0 match. It then adds a
 * sub-result for that packet and, when the packet is found, one for its reply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_046 : iTestCase
    {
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
        /// ExecuteTestcase appends one helper for each selected run, and ValidateTest reads only
        /// the entry at index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Filled in ExecuteTestcase and read by both AddStatusMsgs and ValidateTest, so those two
        /// calls depend on it being non-empty.
        /// </summary>
        private List<byte> ReservedHeader = new List<byte>();
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_046()
        {
            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; grading happens in ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            // When the test is not selected, ReservedHeader stays empty and nothing is captured,
            // so ValidateTest reports NA.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The buffer starts with the single byte 32 rather than the SRQ bytes from
                // EnumDecodeV_1_3.
                List<byte> buffder = new List<byte> { (byte)32 };
                // Must run before the wait below, because AddStatusMsgs reads ReservedHeader[0];
                // an empty result would make that index throw.
                ReservedHeader.AddRange(ObjComm.objhelper.getRandomSrqRequest(1,true));

                buffder.AddRange(ReservedHeader);

                // Random.Next(0, 255) excludes its upper bound, so the trailing byte is between 0
                // and 254.
                Random rand = new Random();
                //Sending random payload to capore
                buffder.Add((byte)rand.Next(0, 255));

                ObjComm.StartTestCase_V_1_3(9, CoilType.Itp, SectionID.HARParmsCoilHi, false, true, buffder, false);
                // The InConform action on Rtp, the pause and then the Send action on Itp are
                // issued in this order before the wait.
                ObjComm.Pol_UserInteractions(TestAction.InConform_ACTION, CoilType.Rtp);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Send_ACTION, CoilType.Itp);
                // AddStatusMsgs is evaluated here, after ReservedHeader has been filled, and the
                // capture below follows the wait.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the captured messages for ValidateTest, tagged with
                // ComplianceSubtestEnum.NONE and the Itp coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Itp));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        /// <summary>
        /// In manual mode nothing is updated and false is returned. Otherwise it validates the
        /// first captured helper, or marks the result NA when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the captured messages for the Reserved packet, then records into qITest whether
        /// it was sent and how the receiver answered. If no match is found, only the first
        /// sub-result is added, marked NA. Exceptions are logged with the test id, and false is
        /// returned.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult testResult1 = new QITestResult("TD_8_3_9 : Verify Reserved packet", 1);
                QITestResult testResult2 = new QITestResult("TD_8_3_9 : Verify the Response of Reserved packet", 2);
               
                QIMsg _qIMsgSentReserved = null;

                List<QIMsg> _qIMsgsSentReserved = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Reserved);

                foreach (QIMsg _qIMsgSentReserve in _qIMsgsSentReserved)
                {
                    // Matches Reserved_ID against the first header byte sent. The first candidate
                    // that also gets a CFG_0 message back for its index is selected.
                    if (ObjComm.objhelper.GetQIdecodedElement(_qIMsgSentReserve.iMsgElements, MsgDecodedEnum.Reserved_ID).DecodedVal == ReservedHeader[0])
                    {
                        QIMsg _qIMsg_1060 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_0, MsgCategory.CFG, 0, _qIMsgSentReserve.iMsgInd);

                        if (_qIMsg_1060 != null && _qIMsg_1060.msgType == MsgType.CFG_0)
                        {
                            _qIMsgSentReserved = _qIMsgSentReserve;
                            break;
                        }

                    }
                }


                if (_qIMsgSentReserved != null)
                {
                    // A found packet is graded INVESTIGATE, with its start time in the description
                    // and no field value printed.
                    testResult1.UpdateTestResult(TestResult.INVESTIGATE);
                    testResult1.UpdateTestDesc("Tester sent Reserved data packet at " + ModuleHelper.FormatTime(_qIMsgSentReserved.dStartTime, Units.PcTimeStamp));

                    // Repeats the CFG_0 lookup, here with a null check, so the description states
                    // whether the packet followed a CFG/ep packet.
                    QIMsg _qIMsg_CFG_0 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_0, MsgCategory.CFG, 0, _qIMsgSentReserved.iMsgInd);
                    if (_qIMsg_CFG_0 != null && _qIMsg_CFG_0.msgType == MsgType.CFG_0)  testResult1.UpdateTestDesc("Reserved data packet is sent next immediate to CFG/ep packet");

                    else testResult1.UpdateTestDesc("Reserved data packet is not sent next immediate to CFG/ep packet");

                    // Links the sub-result to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(testResult1, _qIMsgSentReserved.GlobalPktIndex, _qIMsgSentReserved.dStartTime, _qIMsgSentReserved.dStopTime);
                    qITest.AddTest(testResult1);

                    if (_qIMsgSentReserved != null)
                    {
                        // Looks up the receiver's reply to the selected packet through its
                        // MessageType element.
                        QIMsg _qIMsgSentresponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, _qIMsgSentReserved, MsgDecodedEnum.MessageType);
                        if (_qIMsgSentresponse != null)
                        {
                            // Here Nack_255_56 gives INVESTIGATE, ACK, NOT_IDENTIFIED or NA give
                            // INCOMPLETE, and any other type gives NA.
                            if (_qIMsgSentresponse.msgType == MsgType.Nack_255_56) testResult2.UpdateTestResult(TestResult.INVESTIGATE);

                            else if (_qIMsgSentresponse.msgType == MsgType.ACK || _qIMsgSentresponse.msgType == MsgType.NOT_IDENTIFIED || _qIMsgSentresponse.msgType == MsgType.NA) testResult2.UpdateTestResult(TestResult.INCOMPLETE);

                            else testResult2.UpdateTestResult(TestResult.NA);

                            testResult2.UpdateTestDesc("Response for Reserved packet is " + _qIMsgSentresponse.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(testResult2, _qIMsgSentresponse.GlobalPktIndex, _qIMsgSentresponse.dStartTime, _qIMsgSentresponse.dStopTime);
                        }
                        else
                        {
                            testResult2.UpdateTestResult(TestResult.NA);
                            testResult2.UpdateTestDesc("No response was generated for Reserved packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        testResult2.UpdateTestDesc("Tester unable to send Reserved packet ,Verify the setup and rerun");
                        testResult2.UpdateTestResult(TestResult.NA);
                    }
                    qITest.AddTest(testResult2);

                }
                else
                {
                    // Reached when no Reserved packet carried the header byte with a CFG_0 match,
                    // so the response sub-result is never added.
                    testResult1.UpdateTestDesc("Tester unable to send Reserved data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    testResult1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(testResult1);

                }
            }
            catch (System.Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }




        /// <summary>
        /// Sets up one expected Reserved-type element keyed on Reserved_ID, with ReservedHeader[0]
        /// as its value. Calling it before ExecuteTestcase fills ReservedHeader throws on the empty
        /// list.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement _statusMessage2 = new StatusMessageElement(MsgType.Reserved, false, 1, MsgDecodedEnum.Reserved_ID,  ReservedHeader[0]);
            _statusMessage2.strReceivedExpData = "Tester sent Reserved data packet.";
            _statusMessage2.strNotreceivedExpData = "Tester yet to send Reserved data packet, please adjust the coil!";
            statusMessageElements.Add(_statusMessage2);
            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
