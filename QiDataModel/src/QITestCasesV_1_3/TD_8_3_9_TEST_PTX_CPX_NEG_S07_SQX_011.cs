/*
 * Drives one run in which the tester is given a Specific Request with index 242 and a random
 * second byte, then grades the packet the tester sent and the device's reply. ExecuteTestcase
 * starts the service and, only for a selected case, starts the run, guides the coil removal and
 * realignment, waits for the condition from AddStatusMsgs and stores the capture in a validation
 * helper. ValidateTest() then passes the first stored helper to the two-argument overload. That
 * overload looks for a matching packet preceded by a power-control configuration callback and adds
 * up to two sub-results. ExecuteTestcase must run before ValidateTest.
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
    ///     Implementation logic for test case "TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_011"
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_011 : QiDataModel.QITestCases.iTestCase
    {
        #region Members

        /// <summary>
        /// Communication object shared by execute and validate; the constructor fills it, and the
        /// ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set through testCase before either public method runs, since both read TestId
        /// and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One helper is appended per selected run, and only index 0 is ever validated.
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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // An empty list lets ValidateTest() detect through Count that nothing was captured.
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
            // Never reassigned, so the method always returns false.
            bool bReturnValue = false;
            // Started before the selection check; the stop at the end runs on both paths.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstparams = new List<byte>();
                // Replaces the empty list with the SRQ enum bytes; the index and data byte follow
                // them.
                lstparams = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ, -1); // Specifc Request Enum
                lstparams.Add(0xF2);// 242 as Specific Request Index
                // A fresh random byte is drawn on each run, and validation never inspects it.
                lstparams.Add(ObjComm.objhelper.getrandomData(1)[0]);//can be anything

                // lstparams passes the request bytes into the run; the other arguments are fixed
                // for this case.
                ObjComm.StartTestCase_V_1_3(9, CoilType.AC_1, SectionID.TestControl, false, true, lstparams, false, -1, true, 0, false, false, -1);
                // move the coil on the magnet
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.AC_1, true, true);

                // Dwelling for 500ms only, because if Configuration message is given, message cmpliance application starting to monitor messages from start 
                ObjComm.WaitFor(500, null, false, 0, null, false);
                // move the coils to platform
                ObjComm.Pol_UserInteractions(TestAction.MoveAndAlignCoil, CoilType.AC_1, true, true);

                // to wait until tester sends SRQ/prop data packet
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // create new validation helper for easy work with validation.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.AC_1));
            }
            // Closes the service whether or not the selected branch ran.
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
            // Remains false even when the overload runs, because the overload also returns false
            // on every path.
            bool bReturnValue = false;
            // Manual mode skips validation entirely and leaves the case result unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase captured nothing for this case.
                if (_qivalidation.Count > 0)
                {
                    // Only the first helper is validated; its sub-results land on
                    // TestResultObject.
                    bReturnValue = ValidateTest(testCase.TestResultObject, _qivalidation[0]);
                    // Feeds the object's current result back through UpdateTestResult after the
                    // sub-results are added.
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
            // Never assigned; the outcome is reported only through qITest.
            bool bReturnValue = false;

            // Exceptions are logged and swallowed, so any sub-results already added to qITest
            // remain.
            try
            {
                // Sub-result 1 covers the sent packet and sub-result 2 covers the device's reply;
                // sub-result 2 is added only when a qualifying packet exists.
                QITestResult qiTest1 = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult qiTesta = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);
                
                QIMsg objSRQProp = null;
                // All SRQ data packets in capture order, so the earliest qualifying one is chosen.
                List<QIMsg> objMsgSRQGP = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SRQ_DataPkt);

                foreach (QIMsg x in objMsgSRQGP)
                {
                    QIMsgElement ReqId = ObjComm.objhelper.GetQIdecodedElement(x.iMsgElements, MsgDecodedEnum.SpecificRequestIndex);
                    // Only the index field is checked here; a packet decoding to 0xF2 then goes
                    // through the configuration lookback.
                    if (ReqId.DecodedVal == 0xF2)
                    {
                        // Accepts the packet only when a power-control configuration callback is
                        // found before its index.
                        QIMsg objper = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Cfg_PowerControl, MsgCategory.Callback, 0, x.iMsgInd);                         
                        if (objper!=null && objper.msgType == MsgType.Cfg_PowerControl)
                        {
                            objSRQProp = x;                           
                            // The first qualifying packet ends the search.
                            break;
                        }
                    }

                }

                #region 6.6.8 Specific Request

                // If nothing qualified, only sub-result 1 is reported, as WARN, in the else
                // branch.
                if (objSRQProp != null)
                {

                    QIMsgElement srq_Index = ObjComm.objhelper.GetQIdecodedElement(objSRQProp.iMsgElements, MsgDecodedEnum.SpecificRequestIndex);
                    // The chosen packet already matched 0xF2 in the loop, so this records INFO
                    // with the index in hex and the start time in milliseconds.
                    if (srq_Index.DecodedVal == 0xF2)
                    {
                        qiTest1.UpdateTestResult(TestResult.INFO);
                        qiTest1.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + srq_Index.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(objSRQProp.dStartTime, Units.MS), -1);
                    }
                    else
                    {
                        qiTest1.UpdateTestResult(TestResult.WARN);
                        qiTest1.UpdateTestDesc("Tester unable to send SRQ/prop data packet", -1);
                    }
                    // Ties sub-result 1 to the packet's global index and timing so the report can
                    // locate it.
                    ModuleHelper.Map_TestResult_Index_Timing(qiTest1, objSRQProp.GlobalPktIndex, objSRQProp.dStartTime, objSRQProp.dStopTime);
                    // Repeats the lookback only to choose the wording of an extra description
                    // line; the result value is unchanged.
                    QIMsg objPrevCfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Cfg_PowerControl, MsgCategory.Callback, 0, objSRQProp.iMsgInd);
                    if (objPrevCfg.msgType == MsgType.Cfg_PowerControl)
                        qiTest1.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet", -1);
                    else
                        qiTest1.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet", -1);

                    // Sub-result 1 is added before the reply lookup, so it survives an exception
                    // there.
                    qITest.AddTest(qiTest1);
                    if (objSRQProp != null)
                    {
                        #region 5.3.1.2 optional NAK response - test if tester is able to handle the optional response.
                        // Finds the device's reply to the chosen packet, with ErrorCode used for
                        // decoding.
                        QIMsg temp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objSRQProp, MsgDecodedEnum.ErrorCode);
                        if (temp != null)
                        {
                            // Command-not-supported NAK is the expected answer and gives INFO.
                            // ACK, not-supported NAK or invalid-request NAK gives FAIL, and
                            // anything else gives WARN. For example, NAK_NotSupported yields FAIL
                            // with "Response for SRQ/prop packet is NAK_NotSupported".
                            if (temp.msgType == MsgType.NAK_CmdNotSupported)
                                qiTesta.UpdateTestResult(TestResult.INFO);                              
                            else if (temp.msgType == MsgType.ACK || temp.msgType == MsgType.NAK_NotSupported || temp.msgType == MsgType.NAK_SRQ_InvalidReq)
                                qiTesta.UpdateTestResult(TestResult.FAIL);
                            else
                                qiTesta.UpdateTestResult(TestResult.WARN);
                            qiTesta.UpdateTestDesc("Response for SRQ/prop packet is " + temp.msgType.ToString(), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(qiTesta, temp.GlobalPktIndex, temp.dStartTime, temp.dStopTime);
                        }
                        else
                        {
                            // A missing reply is WARN, not FAIL, with a setup hint.
                            qiTesta.UpdateTestResult(TestResult.WARN);
                            qiTesta.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun", -1);
                        }

                        #endregion 5.3.1.2 optional NAK response - test if tester is able to handle the optional response.
                    }
                    else
                    {
                        qiTesta.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun", -1);
                        qiTesta.UpdateTestResult(TestResult.WARN);
                    }


                    // Sub-result 2 is added once its result and description are settled.
                    qITest.AddTest(qiTesta);
                }
                else
                {
                    // Reached when no SRQ packet had index 0xF2 with a power-control callback
                    // before it, or when none was captured.
                    qiTest1.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.", -1);
                    qiTest1.UpdateTestResult(TestResult.WARN);
                    qITest.AddTest(qiTest1);
                }
                #endregion 6.6.8 Specific Request

            }
            catch (Exception ex)
            {
                // Logs the test id, method name and full exception text; nothing is rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "  --> ValidateTest()" + ex?.ToString());

            }
            return bReturnValue;
        }

        /// <summary>
        /// Add the Required status message to observe for validation
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the one condition that the wait in ExecuteTestcase polls for: an SRQ data
            // packet.
            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();
            // 242 can be given as 357 in detecting, hence ignoring this decoded msg elements
            StatusMessageElement objStatusMsg = new StatusMessageElement(MsgType.SRQ_DataPkt, false, 1, MsgDecodedEnum.SRQ_Reserved, null);
            // Operator prompts for an arrived or still-missing packet; the second asks for a coil
            // adjustment.
            objStatusMsg.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            objStatusMsg.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            lstStatusMsg.Add(objStatusMsg);
            // Wraps the single element with a count of 1.
            StatusMessage objStatusmsgs = new StatusMessage(lstStatusMsg, 1);
            return objStatusmsgs;
        }
        #endregion
    }
}
