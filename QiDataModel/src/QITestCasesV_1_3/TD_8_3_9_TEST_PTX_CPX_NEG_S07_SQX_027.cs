/*
 * Runs one tester step that sends an FOD data packet and then grades the captured traffic.
 * ExecuteTestcase opens the service and, only when the test is selected, builds the payload,
 * starts the step, walks the user through two prompts, waits for the messages that AddStatusMsgs
 * describes, and stores the capture in qIvalidationhelpers. ValidateTest() later passes the first
 * stored capture to the two-argument overload. The overload finds the first type-3 data packet
 * that has a control packet before it, and records two sub-results: one for that packet and one
 * for the reply to it. ExecuteTestcase must run first; otherwise, in auto mode, validation reports
 * ERROR.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System.Timers;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case driven through iTestCase. The caller sets testCase before either ExecuteTestcase
    /// or ValidateTest runs, because both read TestId and TestResultObject from it.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_027 : iTestCase
    {
        #region Private Members
        /// <summary>
        /// Tester communication object, fetched in the constructor through QI_TesterCommCfg's
        /// static accessor and used for every send, wait and message lookup.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures recorded by ExecuteTestcase. ValidateTest only reads entry 0, so a second run
        /// of ExecuteTestcase adds an entry that validation does not grade.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Public Members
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

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_027()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region ExecuteTestCase - Executes test case based on selection of test case
        public bool ExecuteTestcase()
        {
            bool result = false;
                
                // The service starts before the selection check, so the Stop_Service call at the
                // end pairs with it whether or not the test body runs.
                ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<byte> payload = new List<byte>();
                    // Replaces the empty list with the encoded FOD entry from EnumDecodeV_1_3; the
                    // two Add calls then append to that returned list.
                    payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.FOD, -1);
                    payload.Add((byte)0x03);
                    // Adds a single random byte, taken as element 0 of getrandomData(1).
                    payload.Add(ObjComm.objhelper.getrandomData(1)[0]);
                    // Starts the step with the assembled payload, for coil Design_B in section
                    // DSection.
                    ObjComm.StartTestCase_V_1_3(9, CoilType.Design_B, SectionID.DSection, false, true, payload);
                    // The prompts run in this order: move on with Design_A, pause for 500, then
                    // take the next measurement with Design_B.
                    ObjComm.Pol_UserInteractions(TestAction.MOVE_ON_TO_NEXT_TEST_CASE, CoilType.Design_A,true);
                    ObjComm.WaitFor(500, null, false);
                    ObjComm.Pol_UserInteractions(TestAction.NEXT_MEASUREMENT, CoilType.Design_B, true);
                    // Blocks until the messages described by AddStatusMsgs are seen or the
                    // one-minute timing parameter runs out. Only after that is the message
                    // snapshot taken.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Stores the messages gathered so far, tagged with no compliance subtest and
                    // coil Design_B, for ValidateTest to read.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Design_B));
                }
                ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return result;
        }
        #endregion

        #region ValidateTest - Validates the Testcase based on selected Timings
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is graded and false is returned, so the test result object is
            // left as it was.
            if (!ModuleHelper.IsManualMode)  //True if Mode is Auto mode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the object's own TestResult back through UpdateTestResult after the
                    // overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list means ExecuteTestcase did not store anything, for
                    // example because the test was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Grades one capture. Sub-result 1 covers the FOD type-3 packet and its placement;
        /// sub-result 2 covers the reply to that packet. Both are added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qiTestResult = new QITestResult("TD_8_3_9 : Verify FOD packet", 1);
                QITestResult qi_TestResult = new QITestResult("TD_8_3_9 : Verify the Response of FOD packet", 2);
                QIMsg Qi_findOutQIMsg = null;
                List<QIMsg> Qi_getAllQIMsgs = new List<QIMsg>();
                // Only data packets are candidates. The backward search for a control packet still
                // runs over the full capture, qIMsgs.
                Qi_getAllQIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.DtPacket);               
                foreach (QIMsg qiMsg in Qi_getAllQIMsgs)
                {
                    QIMsgElement qIType = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.Type);
                    QIMsgElement qIFODType = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.FODType);

                    if (qIType.DecodedVal == 0x03) //FOD 3
                    {
                        // Looks back from this packet's index for a control-packet command. The
                        // loop breaks on the first hit, so the earliest qualifying packet wins.
                        // For example, in [control, data type 2, control, data type 3] the type-2
                        // packet fails the type check and the type-3 packet is chosen.
                        QIMsg Qi_getprevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ControlPacket, MsgCategory.Command, 0, qiMsg.iMsgInd);
                        if ((Qi_getprevQImsg != null) &&
                (Qi_getprevQImsg.msgType == MsgType.ControlPacket))
                        {
                            Qi_findOutQIMsg = qiMsg;
                            break;
                        }
                    }
                }
                if (Qi_findOutQIMsg != null)
                {
                    // Records the send time of the chosen packet, formatted in milliseconds.
                    qiTestResult.UpdateTestDesc("Tester sent FOD/3 data packet at " + ModuleHelper.FormatTime(Qi_findOutQIMsg.dStartTime, Units.MILLISECOND));
                    QIMsg Qi_getprevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ControlPacket, MsgCategory.Command, 0, Qi_findOutQIMsg.iMsgInd);
                    if (Qi_getprevQImsg.msgType == MsgType.ControlPacket)
                        qiTestResult.UpdateTestDesc("FOD/3 is sent next immediate to CFG/ep packet");
                    else
                        qiTestResult.UpdateTestDesc("FOD/3 is not sent next immediate to CFG/ep packet");

                    // Links sub-result 1 to the packet's global index and its start and stop times
                    // so the report can point at it.
                    ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, Qi_findOutQIMsg.GlobalPktIndex,
                                                             Qi_findOutQIMsg.dStartTime, Qi_findOutQIMsg.dStopTime);

                    if (Qi_findOutQIMsg != null && Qi_findOutQIMsg.msgType == MsgType.DtPacket)
                    {
                        QIMsgElement qIType = ObjComm.objhelper.GetQIdecodedElement(Qi_findOutQIMsg.iMsgElements, MsgDecodedEnum.Type);
                        QIMsgElement qIFODType = ObjComm.objhelper.GetQIdecodedElement(Qi_findOutQIMsg.iMsgElements, MsgDecodedEnum.FODType);
                        if (qIType.DecodedVal == 0x03)
                        {
                            qiTestResult.UpdateTestResult(TestResult.PASS);
                            qiTestResult.UpdateTestDesc("Tester sent FOD/3 data packet at " + ModuleHelper.FormatTime(Qi_findOutQIMsg.dStartTime, Units.MILLISECOND));
                        }
                        else
                        {
                            qiTestResult.UpdateTestResult(TestResult.ERROR);
                            qiTestResult.UpdateTestDesc("Tester unable to send FOD/3 data packet");
                        }
                    }
                    // Sub-result 1 is added before the reply is looked up, so it stays recorded
                    // even if a later step throws.
                    qITest.AddTest(qiTestResult); //Colleting all parameters qiTestResult Object
                                                  //For to get Response for above message
                    QIMsg getResponseMessage = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, Qi_findOutQIMsg, MsgDecodedEnum.MsgType);
                    if (getResponseMessage != null)
                    {
                        // A Not Supported reply passes. End Power Transfer, Control Error or
                        // Received Power Out Of Range gives NA. Any other reply type gives ERROR.
                        if ((MsgType)getResponseMessage.msgType == MsgType.NotSupportedPacket)
                        {
                            qi_TestResult.UpdateTestResult(TestResult.PASS);
                        }
                        else if ((MsgType)getResponseMessage.msgType == MsgType.EndPowerTransfer || (MsgType)getResponseMessage.msgType == MsgType.ControlError ||
                            (MsgType)getResponseMessage.msgType == MsgType.ReceivedPowerOutofRange)
                            qi_TestResult.UpdateTestResult(TestResult.NA);
                        //These are Qi Aqceptable response to Wireless Power Transfer
                        else
                        {
                            //If None of above valid packets are not app replied compliance have to fail test case
                            qi_TestResult.UpdateTestResult(TestResult.ERROR);
                        }
                        // The reply's type name goes into the description whichever grade was
                        // given.
                        qi_TestResult.UpdateTestDesc("Response for FOD/3 packet is " + getResponseMessage.msgType.ToString());
                        ModuleHelper.Map_TestResult_Index_Timing(qi_TestResult, getResponseMessage.GlobalPktIndex,
                              getResponseMessage.dStartTime, getResponseMessage.dStopTime);
                    }
                    else
                    {
                        // Without a reply, sub-result 2 is ERROR and has no packet timing
                        // attached.
                        qi_TestResult.UpdateTestResult(TestResult.ERROR);
                        qi_TestResult.UpdateTestDesc("No response was generated for FOD/3 packet, verify the setup and rerun");
                    }
                    qITest.AddTest(qi_TestResult);
                }
                else
                {
                    // When no qualifying packet is found, only sub-result 1 is added, marked
                    // ERROR; sub-result 2 is never added.
                    qiTestResult.UpdateTestDesc("Tester unable to send FOD/3 data packet, Verfy the setup and rerun.");
                    qiTestResult.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(qiTestResult);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown. Sub-results added
                // before the failure stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }
        #endregion

        #region AddStatusMsgs - Add status Messages for each Testcase
        /// <summary>
        /// Describes what waitforvalidMsgs waits for: one data packet matched on its message type,
        /// together with the texts shown when it arrives or is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Qi_StatusMsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.DtPacket, false, 1, MsgDecodedEnum.MsgType);
            statusMessageElement.strReceivedExpData = "Tester sent FOD data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil!";
            Qi_StatusMsg.Add(statusMessageElement);
            return new StatusMessage(Qi_StatusMsg, 1);
        }
        #endregion
    }
}
