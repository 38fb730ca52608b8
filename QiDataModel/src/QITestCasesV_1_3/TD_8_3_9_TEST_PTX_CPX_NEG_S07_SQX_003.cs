/*
 * Has the tester send a Specific Request packet carrying the bytes 0x02 and 0x31 after a
 * Configuration packet, then grades the captured traffic. ExecuteTestcase starts the service and
 * hands the packet data to ObjComm. It then prompts a lift and place of the receiver, waits on the
 * status condition from AddStatusMsgs, and stores the capture as a QIvalidationhelper in
 * qIvalidationhelpers. ValidateTest must run after that. It reads only the first stored helper and
 * adds up to two sub-results to the test's result object: one for the request and its position
 * after the Configuration packet, and one for the response, which passes only when it is
 * errReqRegection.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned before either public test method runs, because both read
    /// testCase.TestId and testCase.TestResultObject without a null check.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_003 : iTestCase
    {

        #region Variables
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
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject(false). All sending,
        /// waiting and message lookup in this class go through it.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set
            {
                m_ObjComm = value;
            }

        }
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run, but ValidateTest grades only index 0,
        /// so a second run on the same instance is never graded.
        /// </summary>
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



        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Declarations
        #endregion


        #region Constructor
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Test Execution
        /// <summary>
        /// TD_8_3_9 : Verify Specific Request/rpr packet
        /// </summary>        
        public bool ExecuteTestcase()
        {
            bool results = false;

            // Stop_Service at the end runs whether or not the test is selected, so this start is
            // always paired with a stop for the same TestId string.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // When the test is not selected, nothing is sent or captured and the helper list is
            // left unchanged.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> List_TestData1 = new List<byte>();

                // The data is the byte list EnumDecodeV_1_3 returns for SRQ, followed by two more
                // bytes. ValidateTest looks for those bytes in the decoded fields: the data ends
                // in 0x02, 0x31, so a match needs requestfrompwreqvl == 0x02 and
                // reasonforrejection == 0x31.
                List_TestData1 = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                List_TestData1.Add(0x02);//Arbitrary payload
                List_TestData1.Add(0x31);//invalid payload
                // Called before the lift and place prompts, so the test data has already been
                // passed to ObjComm when the receiver goes back down.
                ObjComm.StartTestCase_V_1_3(9, CoilType.CoilType_6_78Mhz, SectionID.RX_SIDE_PART_1A, false, true, List_TestData1, true);



                // The lift prompt uses the 1.93 MHz coil type and the place prompt the 6.78 MHz
                // type that the test was started with, with WaitFor(500) between them.
                ObjComm.Pol_UserInteractions(TestAction.Lift, CoilType.CoilType_1_93Mhz);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.CoilType_6_78Mhz);

                #region Status Messages
                // Passes the one-minute delay parameter and the SpecificRequest condition from
                // AddStatusMsgs. Getupdatedmsgs is read only after this call returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // On a fresh instance this becomes qIvalidationhelpers[0], the entry ValidateTest
                // grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CoilType_6_78Mhz));

                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return results;
        }
        #endregion

        #region Validate Test
        /// <summary>
        /// Grades only in automatic mode. When ModuleHelper.IsManualMode is true, the result object
        /// is left untouched and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase captured nothing, either because it was not
                // run or because the test was not selected. That case is reported as Could Not
                // Validate with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's own TestResult back to UpdateTestResult after the
                    // overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }


        /// <summary>
        /// TD_8_3_9 : Verify Specific Request/rpr packet
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            // An exception raised while searching or grading is caught below and written to the
            // debug logger with the test id, and the method still returns. Sub-results added
            // before the exception stay on qITest.
            try
            {
                // Sub-result 1 covers the request, sub-result 2 its response. Sub-result 2 is
                // added only when a qualifying request was found.
                QITestResult m_qitest1 = new QITestResult("TD_8_3_9 : Verify Specific Request/rpr packet", 1);
                QITestResult m_qitest2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/rpr packet", 2);
                QIMsg SRQrprmsg = null;
                // Goes through the SpecificRequest messages in list order and keeps the first one
                // that has both decoded fields, with values 0x02 and 0x31, and whose previous
                // message from GetPrevQImessage is a Configuration packet. A message with the
                // right bytes but no Configuration packet before it is skipped.
                List<QIMsg> Query_SRQ_rpr = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);
                foreach (QIMsg m in Query_SRQ_rpr)
                {
                    QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(m.iMsgElements, MsgDecodedEnum.requestfrompwreqvl);
                    QIMsgElement ele1 = ObjComm.objhelper.GetQIdecodedElement(m.iMsgElements, MsgDecodedEnum.reasonforrejection);
                    if (ele != null && ele.DecodedVal == 0x02 && ele1 != null && ele1.DecodedVal == 0x31)
                    {
                        // The payload match alone is not enough. The message is selected only if
                        // this lookup returns a non-null Configuration message.
                        QIMsg prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, (MsgCategory)1, 0, m.iMsgInd);//1 cat for the rquest
                        if (prevmsg != null && prevmsg.msgType == MsgType.Configuration)
                        {
                            SRQrprmsg = m;
                            break;
                        }
                    }
                }
                if (SRQrprmsg != null)
                {
                    // Re-reads the two fields that selected the message. The pass text prints
                    // ele1.ParamValue with ToString("X"), which gives uppercase hexadecimal
                    // without leading zeros.
                    QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(SRQrprmsg.iMsgElements, MsgDecodedEnum.requestfrompwreqvl);
                    QIMsgElement ele1 = ObjComm.objhelper.GetQIdecodedElement(SRQrprmsg.iMsgElements, MsgDecodedEnum.reasonforrejection);
                    if (ele != null && ele.DecodedVal == 0x02 && ele1 != null && ele1.DecodedVal == 0x31)
                    {
                        m_qitest1.UpdateTestResult(TestResult.CTT_Pass);
                        m_qitest1.UpdateTestDesc("Tester sent SRQ/rpr data packet with payload as 0x" + ele1.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(SRQrprmsg.dStartTime));
                    }
                    else
                    {
                        m_qitest1.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                        m_qitest1.UpdateTestDesc("Tester unable to send SRQ/rpr data packet.");
                    }
                    // Ties sub-result 1 to the request's global packet index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(m_qitest1, SRQrprmsg.GlobalPktIndex, SRQrprmsg.dStartTime, SRQrprmsg.dStopTime);
                    // Repeats the lookup from the search loop so that a further description states
                    // whether the request came straight after the Configuration packet.
                    QIMsg prevsrqmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, (MsgCategory)1, 0, SRQrprmsg.iMsgInd);//1 cat for the rquest
                    if (prevsrqmsg.msgType == MsgType.Configuration)
                        m_qitest1.UpdateTestDesc("SRQ/rpr data packet is sent next immediate to CFG/ep packet");
                    else
                        m_qitest1.UpdateTestDesc("SRQ/rpr data packet is not sent next immediate to CFG/ep packet");

                    // Sub-result 1 is added before the response lookup, so it is kept even if that
                    // lookup throws.
                    qITest.AddTest(m_qitest1);

                    if (SRQrprmsg != null)
                    {
                        // Finds the message treated as the response to the chosen request in the
                        // same captured list.
                        QIMsg respmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SRQrprmsg, MsgDecodedEnum.prop);
                        if (respmsg != null)
                        {
                            // errReqRegection passes, while errSSReqRegection and the raw MsgType
                            // values 65535 and 65512 fail. Any other type is Could Not Validate,
                            // and the description names the type in every case.
                            if (respmsg.msgType == MsgType.errReqRegection)
                                m_qitest2.UpdateTestResult(TestResult.CTT_Pass);
                            else if (respmsg.msgType == (MsgType)65535 || respmsg.msgType == MsgType.errSSReqRegection || respmsg.msgType == (MsgType)65512)
                                m_qitest2.UpdateTestResult(TestResult.CTT_Fail);
                            else
                                m_qitest2.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                            m_qitest2.UpdateTestDesc("Response for SRQ/rpr packet is " + respmsg.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(m_qitest2, respmsg.GlobalPktIndex, respmsg.dStartTime, respmsg.dStopTime);
                        }
                        else
                        {
                            // A missing response does not fail the test; it is reported as Could
                            // Not Validate with a setup hint.
                            m_qitest2.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                            m_qitest2.UpdateTestDesc("No response was generated for SRQ/rpr packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        m_qitest2.UpdateTestDesc("Tester unable to send SRQ/rpr packet ,Verify the setup and rerun");
                        m_qitest2.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                    }
                    qITest.AddTest(m_qitest2);
                }
                else
                {
                    // No request qualified, so only sub-result 1 is added and no response is
                    // looked for.
                    m_qitest1.UpdateTestDesc("Tester unable to send SRQ/rpr data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    m_qitest1.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                    qITest.AddTest(m_qitest1);
                }

            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + ex); }
            return result;
        }
        #endregion
        #region dynamic status messages
        /// <summary>
        /// Prepare dynamic status messages based on condition
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the condition waitforvalidMsgs waits on: one SpecificRequest element tied to
            // the reasonforrejection field, with texts for the received and not-yet-received
            // states.
            List<StatusMessageElement> states = new List<StatusMessageElement>();
            StatusMessageElement stmg3 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.reasonforrejection);
            stmg3.strReceivedExpData = "Tester sent SRQ/RPR data packet.";
            stmg3.strNotreceivedExpData = "Tester yet to send SRQ/RPR data packet, please adjust the coil!";
            states.Add(stmg3);
            return new StatusMessage(states, 1);
        }
        #endregion
    }
}
