/*
 * Runs one tester step that sends a Proprietary data packet and grades the reply. ExecuteTestcase
 * opens the service and, only when the test is selected, sends a payload made of the byte 0x18
 * followed by UpdatePayload(0x18). It then prompts the user, waits for the message that
 * AddStatusMsgs describes, and stores the capture. ValidateTest() passes the first capture to the
 * overload, which looks for the first Proprietary packet that has a control packet before it. The
 * overload records one sub-result for that packet and one for its reply. ExecuteTestcase must run
 * before validation, or in auto mode the result is ERROR.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// This module SQX_028
    /// It covers the following steps:
    /// 1. Check the DUT Response if Qi sent the Proprietary Message 
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_028 : iTestCase
    {
        #region Private Members
        /// <summary>
        /// Tester communication object from QI_TesterCommCfg's static accessor, shared by execution
        /// and validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures recorded by ExecuteTestcase; validation reads only entry 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the bytes from UpdatePayload(0x18). It is reassigned on each selected run.
        /// </summary>
        private List<byte> payload = new List<byte>();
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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_028()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region ExecuteTestCase - Executes test case based on selection of test case
        public bool ExecuteTestcase()
        {
            bool result = false;
                // Starts the service before the selection check, so Stop_Service runs on both
                // paths.
                ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The payload begins with 0x18, and the same byte goes to UpdatePayload, whose
                    // result is appended after it.
                    List<byte> TestcaseP1 = new List<byte>() { 0x18 };
                    payload = ObjComm.objhelper.UpdatePayload(0x18);
                    TestcaseP1.AddRange(payload);
                    // Starts the step with that payload for coil Design_B in section DSection.
                    ObjComm.StartTestCase_V_1_3(9, CoilType.Design_B, SectionID.DSection, false, true, TestcaseP1);
                    // Prompt order: move on with Design_A, wait 500, then take the next
                    // measurement with Design_B.
                    ObjComm.Pol_UserInteractions(TestAction.MOVE_ON_TO_NEXT_TEST_CASE, CoilType.Design_A,true);
                    ObjComm.WaitFor(500, null, false);
                    ObjComm.Pol_UserInteractions(TestAction.NEXT_MEASUREMENT, CoilType.Design_B,true);
                    // Waits for the Proprietary packet described by AddStatusMsgs, bounded by the
                    // one-minute timing parameter, before the messages are collected.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Stores the collected messages, tagged with no subtest and coil Design_B, for
                    // ValidateTest.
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
            // Manual mode skips grading and returns false.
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
                    // No stored capture means nothing ran; the test is marked ERROR.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Grades one capture. Sub-result 1 covers the Proprietary packet and its placement after a
        /// control packet; sub-result 2 covers its reply.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qiTestResult = new QITestResult("TD_8_3_9 : Verify Proprietary/1e packet", 1);
                QITestResult qi_TestResult = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/1e packet", 2);
                QIMsg Qi_findOutQIMsg = null;
                List<QIMsg> Qi_getAllQIMsgs = new List<QIMsg>();
                // Candidates are Proprietary packets only; the backward control-packet search uses
                // the whole capture.
                Qi_getAllQIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.ProprietaryPacket);
                foreach (QIMsg qiMsg in Qi_getAllQIMsgs)
                {
                    // Looks back from the candidate's index for a control-packet command. The
                    // first candidate that has one is kept, so the earliest match wins.
                    QIMsg Qi_getprevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ControlPacket, MsgCategory.Command, 0, qiMsg.iMsgInd);
                    if ((Qi_getprevQImsg != null) &&
            (Qi_getprevQImsg.msgType == MsgType.ControlPacket))
                    {
                        Qi_findOutQIMsg = qiMsg;
                        break;
                    }
                }
                if (Qi_findOutQIMsg != null)
                {
                    // Finding a qualifying packet is enough for sub-result 1 to pass; the
                    // placement text that follows does not change the grade.
                    qiTestResult.UpdateTestResult(TestResult.PASS);
                    qiTestResult.UpdateTestDesc("Tester sent Proprietary/1e data packet at " + ModuleHelper.FormatTime(Qi_findOutQIMsg.dStartTime, Units.MILLISECOND));
                    QIMsg Qi_getprevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ControlPacket, MsgCategory.Command, 0, Qi_findOutQIMsg.iMsgInd);
                    if (Qi_getprevQImsg.msgType == MsgType.ControlPacket)
                        qiTestResult.UpdateTestDesc("Proprietary/1e data packet is sent next immediate to CFG/ep packet");
                    else
                        qiTestResult.UpdateTestDesc("Proprietary/1e data packet is not sent next immediate to CFG/ep packet");

                    // Links sub-result 1 to the packet's global index and timing.
                    ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, Qi_findOutQIMsg.GlobalPktIndex,
                                                             Qi_findOutQIMsg.dStartTime, Qi_findOutQIMsg.dStopTime);
                    // Sub-result 1 is added before the reply lookup, so it survives an exception
                    // thrown later.
                    qITest.AddTest(qiTestResult); //Colleting all parameters qiTestResult Object
                    if (Qi_findOutQIMsg != null)
                    {
                        //For to get Response for above message
                        QIMsg getResponseMessage = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, Qi_findOutQIMsg, MsgDecodedEnum.MsgType);
                        if (getResponseMessage != null)
                        {
                            // Not Supported passes; End Power Transfer, Control Error or Received
                            // Power Out Of Range gives NA; any other type gives ERROR.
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
                            // The reply type is named in the description for every grade.
                            qi_TestResult.UpdateTestDesc("Response for Proprietary/1e packet is " + getResponseMessage.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qi_TestResult, getResponseMessage.GlobalPktIndex,
                                    getResponseMessage.dStartTime, getResponseMessage.dStopTime);
                        }
                        else
                        {
                            // No reply gives ERROR and no timing mapping.
                            qi_TestResult.UpdateTestResult(TestResult.ERROR);
                            qi_TestResult.UpdateTestDesc("No response was generated for Proprietary/1e packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qi_TestResult.UpdateTestDesc("Tester unable to send Proprietary/1e packet ,Verify the setup and rerun");
                        qi_TestResult.UpdateTestResult(TestResult.ERROR);
                    }
                    qITest.AddTest(qi_TestResult);
                }
                else
                {
                    // No Proprietary packet with a control packet before it: only sub-result 1 is
                    // added, marked ERROR.
                    qiTestResult.UpdateTestDesc("Tester unable to send Proprietary/1e data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qiTestResult.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(qiTestResult);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the test id and swallowed; sub-results already added
                // remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }
        #endregion

        #region AddStatusMsgs - Add status Messages for each Testcase
        /// <summary>
        /// Expects one Proprietary packet, matched on message type, and supplies the texts shown
        /// while waiting and when it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Qi_StatusMsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ProprietaryPacket, false, 1, MsgDecodedEnum.MsgType);
            statusMessageElement.strReceivedExpData = "Tester sent Proprietary 0x18 data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send Proprietary 0x18 data packet, please adjust the coil!";
            Qi_StatusMsg.Add(statusMessageElement);
            return new StatusMessage(Qi_StatusMsg, 1);
        }
        #endregion
    }
}
