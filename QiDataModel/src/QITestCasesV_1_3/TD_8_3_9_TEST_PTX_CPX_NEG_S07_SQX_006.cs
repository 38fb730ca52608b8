/*
 * Runs a test case in which the tester sends an SRQ packet carrying the bytes 5 and 1, then grades
 * the traffic it captured. ExecuteTestcase starts the service, builds the payload, drives the
 * tester, waits on the element from AddStatusMsgs and stores the captured messages as a
 * QIvalidationhelper. ValidateTest later reads the first stored helper and adds sub-results to the
 * test's result object. The first sub-result covers the Reserved-type packet whose Reserved_ID and
 * SubID are 5 and 1 and that has a CFG_0 match; the second covers the reply to that packet.
 * ExecuteTestcase must run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
     /// <summary>
     /// Holds the test details, the tester connection and the captured message sets that
     /// ExecuteTestcase and ValidateTest share.
     /// </summary>
     class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_006 : iTestCase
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
        /// The list starts empty, so ValidateTest sees Count 0 and reports NA until ExecuteTestcase
        /// has captured something.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; the outcome is recorded later by ValidateTest from the
        /// messages captured here.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;

            // The service is started and stopped around the run even when the test is not
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // When the test is not selected, nothing is captured, so ValidateTest later takes its
            // NA branch.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> buffder = new List<byte>();

                // The buffer starts with the bytes EnumDecodeV_1_3 gives for SRQ; the two bytes
                // appended next are the values ValidateTest later looks for in Reserved_ID and
                // SubID.
                buffder = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);

                buffder.Add(5);
                buffder.Add(1);

                ObjComm.StartTestCase_V_1_3(9, CoilType.Itp, SectionID.HARParmsCoilHi, false, true, buffder, false);
                // The InConform action on Rtp, the pause and then the Send action on Itp are
                // issued in this order before the wait for traffic.
                ObjComm.Pol_UserInteractions(TestAction.InConform_ACTION, CoilType.Rtp);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Send_ACTION, CoilType.Itp);
                // Waits using the expected-message element from AddStatusMsgs and the one-minute
                // timing parameter; the capture on the next line comes after this wait, so it
                // holds the traffic that arrived during it.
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
        /// first captured helper, or marks the whole result NA when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Adds the sub-results to the test's own result object; the value returned
                    // here is always false.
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
        /// was sent and how the receiver answered. If no matching packet is found, only the first
        /// sub-result is added, marked NA. Any exception is logged with the test id and false is
        /// returned; sub-results already added stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult testResult1 = new QITestResult("TD_8_3_9 : Verify Specific Request/rep packet", 1);
                QITestResult testResult2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/rep packet", 2);

                QIMsg _qIMsgSentReserved = null;

                // Only Reserved-type messages are candidates; an empty list leaves the selected
                // packet null and leads to the NA branch below.
                List<QIMsg> _qIMsgsSentReserved = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Reserved);

                foreach (QIMsg _qIMsgSentReserve in _qIMsgsSentReserved)
                {
                    QIMsgElement _qIMsgElement1 = ObjComm.objhelper.GetQIdecodedElement(_qIMsgSentReserve.iMsgElements, MsgDecodedEnum.Reserved_ID);
                    QIMsgElement _qIMsgElement2 = ObjComm.objhelper.GetQIdecodedElement(_qIMsgSentReserve.iMsgElements, MsgDecodedEnum.SubID);

                    // Matches the bytes 5 and 1 appended in ExecuteTestcase. A packet with those
                    // values but no CFG_0 message returned for its index is skipped, and the first
                    // packet that passes both checks is selected.
                    if (_qIMsgElement1.DecodedVal == 5 &&  _qIMsgElement2.DecodedVal == 1  )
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
                    QIMsgElement _qIMsgElement2 = ObjComm.objhelper.GetQIdecodedElement(_qIMsgSentReserved.iMsgElements, MsgDecodedEnum.SubID);

                    if (_qIMsgElement1.DecodedVal == 5 && _qIMsgElement2.DecodedVal == 1 ){ 
                                  // A found packet is graded INVESTIGATE. The description prints
                                  // SubID's ParamValue in uppercase hex, so a value of 26 would
                                  // read 0x1A.
                                  testResult1.UpdateTestResult(TestResult.INVESTIGATE);
                    testResult1.UpdateTestDesc("Tester sent SRQ/rep data packet with payload as 0x" + _qIMsgElement2.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(_qIMsgSentReserved.dStartTime, Units.PcTimeStamp));}

                    else
                    {
                        testResult1.UpdateTestResult(TestResult.NA);
                        testResult1.UpdateTestDesc("Tester unable to send SRQ/rep data packet.");
                    }
                    // Links the sub-result to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(testResult1, _qIMsgSentReserved.GlobalPktIndex, _qIMsgSentReserved.dStartTime, _qIMsgSentReserved.dStopTime);
                    // Repeats the CFG_0 lookup from the search so the description states whether
                    // the packet followed a CFG/ep packet.
                    QIMsg _qIMsg_1060 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_0, MsgCategory.CFG, 0, _qIMsgSentReserved.iMsgInd);
                    if (_qIMsg_1060.msgType == MsgType.CFG_0) testResult1.UpdateTestDesc("SRQ/rep data packet is sent next immediate to CFG/ep packet");
                    
                    else testResult1.UpdateTestDesc("SRQ/rep data packet is not sent next immediate to CFG/ep packet");

                    
                    qITest.AddTest(testResult1);

                    if (_qIMsgSentReserved != null)
                    {
                        // Looks up the receiver's reply to the selected packet through its
                        // MessageType element.
                        QIMsg _qIMsgSentresponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, _qIMsgSentReserved, MsgDecodedEnum.MessageType);
                        if (_qIMsgSentresponse != null)
                        {
                            // Here NOT_IDENTIFIED or NA gives INVESTIGATE, ACK or Nack_255_56
                            // gives INCOMPLETE, and any other type gives NA.
                            if (_qIMsgSentresponse.msgType == MsgType.NOT_IDENTIFIED || _qIMsgSentresponse.msgType == MsgType.NA) testResult2.UpdateTestResult(TestResult.INVESTIGATE);

                            else if (_qIMsgSentresponse.msgType == MsgType.ACK || _qIMsgSentresponse.msgType == MsgType.Nack_255_56) testResult2.UpdateTestResult(TestResult.INCOMPLETE);

                            else testResult2.UpdateTestResult(TestResult.NA);

                            testResult2.UpdateTestDesc("Response for SRQ/rep packet is " + _qIMsgSentresponse.msgType);
                            ModuleHelper.Map_TestResult_Index_Timing(testResult2, _qIMsgSentresponse.GlobalPktIndex, _qIMsgSentresponse.dStartTime, _qIMsgSentresponse.dStopTime);
                        }
                        else
                        {
                            testResult2.UpdateTestResult(TestResult.NA);
                            testResult2.UpdateTestDesc("No response was generated for SRQ/rep packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        testResult2.UpdateTestDesc("Tester unable to send SRQ/rep packet ,Verify the setup and rerun");
                        testResult2.UpdateTestResult(TestResult.NA);
                    }
                    qITest.AddTest(testResult2);

                }
                else
                {
                    // Reached when no Reserved packet carried 5 and 1 with a CFG_0 match, so the
                    // response sub-result is never added.
                    testResult1.UpdateTestDesc("Tester unable to send SRQ/rep data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    testResult1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(testResult1);

                }
            }
            catch (System.Exception ex)
            {
                // The log entry carries the test id followed by the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return result;
        }




        /// <summary>
        /// Describes the single expected message for the wait in ExecuteTestcase: a Reserved-type
        /// message checked on its SubID, with texts for when it has and has not been seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement _statusMessage2 = new StatusMessageElement(MsgType.Reserved, false, 1,MsgDecodedEnum.SubID);
            _statusMessage2.strReceivedExpData = "Tester sent SRQ/RePing data packet.";
            _statusMessage2.strNotreceivedExpData = "Tester yet to send SRQ/RePing data packet, please adjust the coil!";
            statusMessageElements.Add(_statusMessage2);
            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
