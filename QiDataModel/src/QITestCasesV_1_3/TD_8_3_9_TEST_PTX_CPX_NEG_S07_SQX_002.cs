/*
 * Drives one run in which the tester is given a Specific Request with fixed payload bytes, then
 * grades the packet the tester sent and the device's reply to it. ExecuteTestcase starts the
 * service. If the case is selected, it builds the request bytes, starts the run and walks the
 * operator through removing and realigning the coil. It then waits for the condition built by
 * AddStatusMsgs and stores the captured messages in a new validation helper. ValidateTest() then
 * passes the first stored helper to the two-argument overload, which adds up to two sub-results to
 * the case result. ExecuteTestcase must therefore run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    ///     Test case in the context 
    ///     Implementation logic for test case "TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_002"
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_002 : QiDataModel.QITestCases.iTestCase
    {
        #region Members

        /// <summary>
        /// Communication object used by both the execute and validate paths; the constructor fills
        /// it, and the ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Set from outside through testCase; both public methods read TestId and TestResultObject
        /// from it, so it must be assigned before either is called.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one helper per selected run, and ValidateTest() reads only index
        /// 0, so any later helpers are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties
        /// <summary>
        /// gets and sets the test case
        /// </summary>
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        /// <summary>
        /// gets and sets the helper commmand
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// get adn set the validation component.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region ctors

        /// <summary>
        /// default constructor
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty so that ValidateTest() can use Count to tell whether any capture
            // happened.
            _qivalidation = new List<QIvalidationhelper>();

        }
        #endregion

        #region Methods
        /// <summary>
        ///     Execute the test case implementation.
        /// </summary>
        /// <returns>
        ///     "true" if everything is fine; 
        ///     "false" if something is wrong.
        /// </returns>
        public bool ExecuteTestcase()
        {
            // Never reassigned, so this method returns false on every path.
            bool bReturnValue = false;
            // The service is started before the selection check, and the stop at the end runs on
            // both paths, so an unselected case still gets a matching start and stop.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstparams = new List<byte>();
                // The list returned for the SRQ enum replaces the empty one created above, and the
                // two bytes appended next go out with it. ValidateTest later expects 0x01 in the
                // SpecificRequestIndex element.
                lstparams = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ, -1); // Specifc Request Enum
                lstparams.Add(0x01);
                lstparams.Add(0x0A);

                // lstparams carries the request bytes into the run; the remaining arguments are
                // fixed for this case.
                ObjComm.StartTestCase_V_1_3(9, CoilType.AC_1, SectionID.TestControl, false, true, lstparams, false, -1, true, 0, false, false, -1);
                // move the coil on the magnet
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.AC_1, true, true);

                // Dwelling for 500ms only, because if Configuration message is given, message cmpliance application starting to monitor messages from start 
                ObjComm.WaitFor(500, null, false, 0, null, false);
                // move the coils to platform
                ObjComm.Pol_UserInteractions(TestAction.MoveAndAlignCoil, CoilType.AC_1, true, true);

                // to wait until tester sends SRQ/gp data packet
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // create new validation helper for easy work with validation.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.AC_1));
            }
            // Closes the service opened at the top, whether or not the selected branch ran.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bReturnValue;
        }


        /// <summary>
        ///     Validate the test case and set up the final result in "TestResult" object.
        /// </summary>
        /// <returns>
        ///     "true" if everything is fine; 
        ///     "false" if something is wrong.
        /// </returns>
        public bool ValidateTest()
        {
            // Stays false even when the overload runs, because the overload also returns false on
            // every path.
            bool bReturnValue = false;
            // In manual mode no validation happens and the case result is left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                // The list is empty when ExecuteTestcase captured nothing, either because it was
                // not called or because the case was not selected.
                if (_qivalidation.Count > 0)
                {
                    // Only the first helper is validated; the overload adds its sub-results to
                    // TestResultObject.
                    bReturnValue = ValidateTest(testCase.TestResultObject, _qivalidation[0]);
                    // Feeds the object's current result back through UpdateTestResult after the
                    // sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bReturnValue;
        }

        /// <summary>
        ///     Validate the test case and set up the final result in "TestResult" object.
        /// </summary>
        /// <param name="qITest">iqtest result object to update the result</param>
        /// <param name="qIvalidationhelper">validation that has messages</param>
        /// <returns>
        ///     "true" if everything is fine; 
        ///     "false" if something is wrong.
        /// </returns>


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never assigned, so callers always get false; the real outcome is carried only by the
            // sub-results added to qITest.
            bool bReturnValue = false;

            // Any exception raised while the messages are examined is logged and swallowed, so
            // qITest keeps whatever sub-results were added before the failure.
            try
            {
                // Sub-result 1 reports whether the packet was sent. Sub-result 2, created on the
                // next line, reports the device's answer and is added only when a qualifying
                // packet is found.
                QITestResult qiTest1 = new QITestResult("TD_8_3_9 : Verify Specific Request/gp packet", 1);
                QITestResult qiTesta = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/gp packet", 2);
               
                // Stays null unless a packet passes both the field checks and the
                // preceding-configuration check in the loop.
                QIMsg objSRQgp = null;

                // Candidates are all SRQ data packets in capture order, so the earliest qualifying
                // one is chosen.
                List<QIMsg> objMsgSRQGP = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SRQ_DataPkt);

                foreach (QIMsg x in objMsgSRQGP)
                {
                   QIMsgElement ReqId = ObjComm.objhelper.GetQIdecodedElement(x.iMsgElements, MsgDecodedEnum.SpecificRequestIndex);
                   QIMsgElement SrqId = ObjComm.objhelper.GetQIdecodedElement(x.iMsgElements, MsgDecodedEnum.SRQ_Id);
                    // Both elements must decode and match, with index 0x01 and SRQ_Id 0x05. A
                    // packet missing either element is skipped instead of causing an exception.
                    if (ReqId != null && ReqId.DecodedVal == 0x01 && SrqId != null && SrqId.DecodedVal == 0x05)
                    {
                       
                        // Looks back from this packet's index for an extended configuration
                        // callback. The packet is accepted only when one is found, and that is how
                        // "sent right after CFG" is judged.
                        QIMsg objper = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Cfg_Extended, MsgCategory.Callback, 0, x.iMsgInd);
                        if (objper!=null && objper.msgType == MsgType.Cfg_Extended)
                        {
                             objSRQgp = x;
                            // Stops at the first match so later SRQ packets are not examined.
                            break;
                        }
                    }

                }

                #region 6.6.7 Specific Request

                // When no packet qualified, the else branch reports only sub-result 1, as WARN.
                if (objSRQgp != null)
                {

                    QIMsgElement srq_Index = ObjComm.objhelper.GetQIdecodedElement(objSRQgp.iMsgElements, MsgDecodedEnum.SpecificRequestIndex);
                    QIMsgElement srq_Id = ObjComm.objhelper.GetQIdecodedElement(objSRQgp.iMsgElements, MsgDecodedEnum.SRQ_Id);
                    // The chosen packet already passed these checks in the loop, so this records
                    // INFO with the SRQ_Id value in hex and the packet's start time in
                    // milliseconds.
                    if (srq_Index.DecodedVal == 0x01 && srq_Id != null && srq_Id.DecodedVal == 0x05) 
                    {
                        qiTest1.UpdateTestResult(TestResult.INFO);
                        qiTest1.UpdateTestDesc("Tester sent SRQ/gp data packet with payload as 0x" + srq_Id.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(objSRQgp.dStartTime, Units.MS), -1);
                    }
                    else
                    {
                        qiTest1.UpdateTestResult(TestResult.WARN);
                        qiTest1.UpdateTestDesc("Tester unable to send SRQ/gp data packet.", -1);
                    }
                    // Ties sub-result 1 to the packet's global index and start and stop times so
                    // the report can point at it.
                    ModuleHelper.Map_TestResult_Index_Timing(qiTest1, objSRQgp.GlobalPktIndex, objSRQgp.dStartTime, objSRQgp.dStopTime);
                    // Repeats the loop's lookback only to pick the wording of an extra description
                    // line; the result value is not changed here.
                    QIMsg objPrevCfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Cfg_Extended, MsgCategory.Callback, 0, objSRQgp.iMsgInd);
                    if (objPrevCfg.msgType == MsgType.Cfg_Extended)
                      qiTest1.UpdateTestDesc("SRQ/gp data packet is sent next immediate to CFG/ep packet", -1);
                    else
                       qiTest1.UpdateTestDesc("SRQ/gp data packet is not sent next immediate to CFG/ep packet", -1);
                    // Sub-result 1 is added before the reply is looked up, so it stays recorded
                    // even if the reply lookup throws.
                    qITest.AddTest(qiTest1);
                    if (objSRQgp != null)
                    {
                        #region 5.3.1.2 optional NAK response - test if tester is able to handle the optional response.
                        // Finds the device's reply to the chosen packet, with the ErrorCode
                        // element used to decode it.
                        QIMsg temp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objSRQgp, MsgDecodedEnum.ErrorCode);
                        if (temp != null)
                        {
                            // Not-supported or not-implemented NAK is the expected answer and
                            // gives INFO. ACK or command-not-supported NAK gives FAIL, and any
                            // other reply type gives WARN. For example, an ACK yields FAIL with
                            // the text "Response for SRQ/gp packet is ACK".
                            if(temp.msgType == MsgType.NAK_NotSupported || temp.msgType == MsgType.NAK_NotImplemented)
                                qiTesta.UpdateTestResult(TestResult.INFO);
                            else if (temp.msgType == MsgType.ACK || temp.msgType == MsgType.NAK_CmdNotSupported)
                                qiTesta.UpdateTestResult(TestResult.FAIL);
                            else
                                qiTesta.UpdateTestResult(TestResult.WARN);

                            qiTesta.UpdateTestDesc("Response for SRQ/gp packet is " + temp.msgType.ToString(), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(qiTesta, temp.GlobalPktIndex, temp.dStartTime, temp.dStopTime);
                        }
                        else
                        {
                            // No reply at all is reported as WARN, not FAIL, with a hint to check
                            // the setup.
                            qiTesta.UpdateTestResult(TestResult.WARN);
                            qiTesta.UpdateTestDesc("No response was generated for SRQ/gp packet, verify the setup and rerun", -1);
                        }

                        #endregion 5.3.1.2 optional NAK response - test if tester is able to handle the optional response.
                    }

                    else
                    {
                        qiTesta.UpdateTestDesc("Tester unable to send SRQ/gp packet ,Verify the setup and rerun", -1);
                        qiTesta.UpdateTestResult(TestResult.WARN);
                    }

                    // Sub-result 2 is added only after its result and description are settled.
                    qITest.AddTest(qiTesta);
                }
                else
                {
                    // Reached when no SRQ packet was captured, or when none passed both the field
                    // checks and the configuration lookback.
                    qiTest1.UpdateTestDesc("Tester unable to send SRQ/gp data packet next immediate to CFG/ep packet, Verfy the setup and rerun.", -1);
                    qiTest1.UpdateTestResult(TestResult.WARN);
                    qITest.AddTest(qiTest1);
                }
                #endregion 6.6.7 Specific Request

            }
            catch (Exception ex)
            {
                // Writes the test id, the method name and the full exception text to the debug
                // log; nothing is rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex?.ToString());

            }
            return bReturnValue;
        }

        /// <summary>
        /// Add the Required status message to observe for validation
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the single condition that the wait in ExecuteTestcase watches for: an SRQ
            // data packet carrying a decoded SRQ_Id element.
            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();
            StatusMessageElement objStatusMsg = new StatusMessageElement(MsgType.SRQ_DataPkt, false, 1, MsgDecodedEnum.SRQ_Id, null);
            // Operator prompts shown when the packet arrives or is still missing; the second one
            // asks the operator to adjust the coil.
            objStatusMsg.strReceivedExpData = "Tester sent SRQ/GP data packet.";
            objStatusMsg.strNotreceivedExpData = "Tester yet to send SRQ/GP data packet, please adjust the coil!";
            lstStatusMsg.Add(objStatusMsg);
            // Wraps the one-element list with a count of 1.
            StatusMessage objStatusmsgs = new StatusMessage(lstStatusMsg, 1);
            return objStatusmsgs;
        }
        #endregion
    }
}
