/*
 * Runs a test case in which the tester sends an SRQ packet with a random request payload, then
 * grades the captured traffic. ExecuteTestcase draws the payload into a field, appends it to the
 * SRQ bytes, drives the tester, waits on the element from AddStatusMsgs and stores the captured
 * messages. ValidateTest later matches the first payload byte against the Reserved_ID of captured
 * Reserved-type messages. It therefore depends on ExecuteTestcase having run first on the same
 * instance. It adds one sub-result for the sent packet and, when that packet is found, one for the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_007 : iTestCase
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
        /// Holds the random bytes drawn in ExecuteTestcase; ValidateTest compares only payload[0].
        /// If the two-argument ValidateTest runs while this list is empty, indexing it throws and
        /// the catch logs the error.
        /// </summary>
        private List<byte> payload = new List<byte>();
        /// <summary>
        /// The helper list starts empty, so ValidateTest reports NA until something is captured.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_007()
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

            // When the test is not selected, the payload stays empty and nothing is captured, so
            // ValidateTest reports NA.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> buffder = new List<byte>();

                buffder = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                // Replaces the field on each selected run; the same bytes are sent here and looked
                // for later in Reserved_ID.
                payload = ObjComm.objhelper.getrandomData(2);
              
               
                buffder.AddRange(payload);

                ObjComm.StartTestCase_V_1_3(9, CoilType.Itp, SectionID.HARParmsCoilHi, false, true, buffder, false);
                // The InConform action on Rtp, the pause and then the Send action on Itp are
                // issued in this order before the wait for traffic.
                ObjComm.Pol_UserInteractions(TestAction.InConform_ACTION, CoilType.Rtp);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Send_ACTION, CoilType.Itp);
                // Waits using the element from AddStatusMsgs and the one-minute timing parameter;
                // the capture below follows the wait, so it holds the traffic that arrived during
                // it.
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
        /// Searches the captured messages for the SRQ packet, then records into qITest whether it
        /// was sent and how the receiver answered. If no match is found, only the first sub-result
        /// is added, marked NA. Exceptions are logged with the test id, and false is returned.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult testResult1 = new QITestResult("TD_8_3_9 : Verify Specific Request packet", 1);
                QITestResult testResult2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request packet", 2);

                QIMsg _qIMsgSentReserved = null;

                // Only Reserved-type messages are candidates; an empty list leaves the selection
                // null and leads to the NA branch.
                List<QIMsg> _qIMsgsSentReserved = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Reserved);

                foreach (QIMsg _qIMsgSentReserve in _qIMsgsSentReserved)
                {
                    QIMsgElement _qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(_qIMsgSentReserve.iMsgElements, MsgDecodedEnum.Reserved_ID);
                    

                    // Only the first payload byte is checked against Reserved_ID. The first
                    // candidate that also gets a CFG_0 message back for its index is selected.
                    if (_qIMsgElement1.DecodedVal ==payload[0] )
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
                    QIMsgElement _qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(_qIMsgSentReserved.iMsgElements, MsgDecodedEnum.Reserved_ID);
                   

                    if (_qIMsgElement1.DecodedVal == payload[0]){ 
                                  testResult1.UpdateTestResult(TestResult.INVESTIGATE);
                    // A found packet is graded INVESTIGATE, and the description prints
                    // Reserved_ID's ParamValue in its default, non-hex form.
                    testResult1.UpdateTestDesc("Tester sent SRQ data packet with request field as " + _qIMsgElement1.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(_qIMsgSentReserved.dStartTime, Units.PcTimeStamp));}

                    else
                    {
                        testResult1.UpdateTestResult(TestResult.NA);
                        testResult1.UpdateTestDesc("Tester unable to send SRQ data packet ");
                    }
                    // Links the sub-result to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(testResult1, _qIMsgSentReserved.GlobalPktIndex, _qIMsgSentReserved.dStartTime, _qIMsgSentReserved.dStopTime);
                    // Repeats the CFG_0 lookup from the search so the description states whether
                    // the packet followed a CFG/ep packet.
                    QIMsg _qIMsg_1060 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_0, MsgCategory.CFG, 0, _qIMsgSentReserved.iMsgInd);
                    if (_qIMsg_1060.msgType == MsgType.CFG_0) testResult1.UpdateTestDesc("SRQ data packet is sent next immediate to CFG/ep packet");

                    else testResult1.UpdateTestDesc("SRQ data packet is not sent next immediate to CFG/ep packet");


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

                            testResult2.UpdateTestDesc("Response for SRQ packet is " + _qIMsgSentresponse.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(testResult2, _qIMsgSentresponse.GlobalPktIndex, _qIMsgSentresponse.dStartTime, _qIMsgSentresponse.dStopTime);
                        }
                        else
                        {
                            testResult2.UpdateTestResult(TestResult.NA);
                            testResult2.UpdateTestDesc("No response was generated for SRQ packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        testResult2.UpdateTestDesc("Tester unable to send SRQ packet ,Verify the setup and rerun");
                        testResult2.UpdateTestResult(TestResult.NA);
                    }
                    qITest.AddTest(testResult2);

                }
                else
                {
                    // Reached when no Reserved packet carried payload[0] with a CFG_0 match, so
                    // the response sub-result is never added.
                    testResult1.UpdateTestDesc("Tester unable to send SRQ data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    testResult1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(testResult1);

                }
            }
            catch (System.Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return result;
        }




        /// <summary>
        /// Describes the single expected message for the wait in ExecuteTestcase: a Reserved-type
        /// message keyed on MessageType rather than on the random payload bytes.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement _statusMessage2 = new StatusMessageElement(MsgType.Reserved, false, 1, MsgDecodedEnum.MessageType);
            _statusMessage2.strReceivedExpData = "Tester sent SRQ data packet.";
            _statusMessage2.strNotreceivedExpData = "Tester yet to send SRQ data packet, please adjust the coil!";
            statusMessageElements.Add(_statusMessage2);
            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
