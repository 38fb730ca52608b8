/*
 * Runs one tester step that sends a Vendor Proprietary data packet and grades the reply. When the
 * test is selected, ExecuteTestcase sends the byte 0x19 followed by UpdatePayload(0x19). It then
 * prompts the user, waits for the message that AddStatusMsgs describes, and stores the capture in
 * qIvalidationhelpers. ValidateTest() passes the first capture to the overload, which finds the
 * first Vendor Proprietary packet that has a control packet before it. The overload records one
 * sub-result for that packet and one for the reply. ExecuteTestcase must run first, or in auto
 * mode validation reports ERROR.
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
    /// Test case driven through iTestCase. testCase must be set before execution or validation,
    /// because both read TestId and TestResultObject.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_029: iTestCase
    {
        #region Private Members
        /// <summary>
        /// Tester communication object from QI_TesterCommCfg's static accessor, used for every
        /// send, wait and lookup.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null; 
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures recorded by ExecuteTestcase; only entry 0 is graded.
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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_029()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region ExecuteTestCase - Executes test case based on selection of test case
        public bool ExecuteTestcase()
        {
            bool result = false;

                // Starts the service ahead of the selection check so that Stop_Service pairs with
                // it on both paths.
                ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload starts with 0x19, and UpdatePayload(0x19) is appended after it.
                List<byte> TestcaseP1 = new List<byte>() { 0x19 };
                TestcaseP1.AddRange(ObjComm.objhelper.UpdatePayload(0x19));
                // Starts the step with that payload for coil Design_B in section DSection.
                ObjComm.StartTestCase_V_1_3(9, CoilType.Design_B, SectionID.DSection, false, true, TestcaseP1);
                // Prompt order: move on with Design_A, wait 500, then the next measurement with
                // Design_B.
                ObjComm.Pol_UserInteractions(TestAction.MOVE_ON_TO_NEXT_TEST_CASE, CoilType.Design_A,true);
                ObjComm.WaitFor(500, null, false);
                ObjComm.Pol_UserInteractions(TestAction.NEXT_MEASUREMENT, CoilType.Design_B,true);
                // Waits for the packet described by AddStatusMsgs, bounded by the one-minute
                // timing parameter, before the messages are collected.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the collected messages, tagged with no subtest and coil Design_B, for
                // validation.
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
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)  //True if Mode is Auto mode
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the object's own TestResult back through UpdateTestResult once the
                    // sub-results are in.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture, so the test is marked ERROR with a hint to check the
                    // setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Grades one capture. Sub-result 1 covers the Vendor Proprietary packet and its placement;
        /// sub-result 2 covers its reply.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qiTestResult = new QITestResult("TD_8_3_9 : Verify Proprietary/1o packet", 1);
                QITestResult qi_TestResult = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/1o packet", 2);
                QIMsg Qi_findOutQIMsg = null;
                List<QIMsg> Qi_getAllQIMsgs = new List<QIMsg>();
                // Candidates are Vendor Proprietary packets; the control-packet search runs over
                // the full capture.
                Qi_getAllQIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.VendorProprietary);
                foreach (QIMsg qiMsg in Qi_getAllQIMsgs)
                {
                    // Looks back from the candidate's index for a control-packet command. The loop
                    // stops at the first candidate that has one.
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
                    // A qualifying packet passes sub-result 1; the placement text does not alter
                    // that grade.
                    qiTestResult.UpdateTestResult(TestResult.PASS);
                    qiTestResult.UpdateTestDesc("Tester sent Proprietary/1o data packet at " + ModuleHelper.FormatTime(Qi_findOutQIMsg.dStartTime, Units.MILLISECOND));
                    QIMsg Qi_getprevQImsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ControlPacket, MsgCategory.Command, 0, Qi_findOutQIMsg.iMsgInd);
                    if (Qi_getprevQImsg.msgType == MsgType.ControlPacket)
                        qiTestResult.UpdateTestDesc("Proprietary/1o data packet is sent next immediate to CFG/ep packet");
                    else
                        qiTestResult.UpdateTestDesc("Proprietary/1o data packet is not sent next immediate to CFG/ep packet");

                    // Links sub-result 1 to the packet's global index and timing.
                    ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, Qi_findOutQIMsg.GlobalPktIndex,
                                                             Qi_findOutQIMsg.dStartTime, Qi_findOutQIMsg.dStopTime);
                    // Sub-result 1 is added before the reply lookup, so it survives a later
                    // exception.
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
                            qi_TestResult.UpdateTestDesc("Response for Proprietary/1o packet is " + getResponseMessage.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qi_TestResult, getResponseMessage.GlobalPktIndex,
                                    getResponseMessage.dStartTime, getResponseMessage.dStopTime);
                        }
                        else
                        {
                            // No reply gives ERROR without timing.
                            qi_TestResult.UpdateTestResult(TestResult.ERROR);
                            qi_TestResult.UpdateTestDesc("No response was generated for Proprietary/1o packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qi_TestResult.UpdateTestDesc("Tester unable to send Proprietary/1o packet ,Verify the setup and rerun");
                        qi_TestResult.UpdateTestResult(TestResult.ERROR);
                    }
                    qITest.AddTest(qi_TestResult);
                }
                else
                {
                    // No qualifying packet: only sub-result 1 is added, marked ERROR.
                    qiTestResult.UpdateTestDesc("Tester unable to send Proprietary/1o data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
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
        /// Expects one Vendor Proprietary packet, matched on message type, with the texts shown
        /// while waiting and on arrival.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Qi_StatusMsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.VendorProprietary, false, 1, MsgDecodedEnum.MsgType);
            statusMessageElement.strReceivedExpData = "Tester sent Proprietary 0x19 data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send Proprietary 0x19 data packet, please adjust the coil!";
            Qi_StatusMsg.Add(statusMessageElement);
            return new StatusMessage(Qi_StatusMsg, 1);
                  
        }
        #endregion
    }
}
