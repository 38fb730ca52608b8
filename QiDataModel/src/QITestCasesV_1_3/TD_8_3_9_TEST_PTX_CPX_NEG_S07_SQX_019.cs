/*
 * Has the tester send a Specific Request packet whose request byte is 0xFA, followed by one random
 * byte, after a Configuration packet, then grades the captured traffic. ExecuteTestcase starts the
 * service, hands the data to ObjComm, prompts a lift and place of the receiver, waits on the
 * condition from AddStatusMsgs, and stores the capture in qIvalidationhelpers. ValidateTest must
 * run after that and reads only the first stored helper. It compares only the 0xFA request field,
 * never the random byte, and its response sub-result passes only when the response is
 * errSSReqRegection.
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
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, since both read its TestId
    /// and TestResultObject.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_019 : iTestCase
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
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject(false) and used for
        /// every send, wait and message lookup here.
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
        /// Each selected run of ExecuteTestcase appends one entry. ValidateTest looks only at index
        /// 0.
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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_019()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Test Execution
        /// <summary>
        /// TD_8_3_9 : Verify Specific Request/Prop packet
        /// </summary>        
        public bool ExecuteTestcase()
        {
            bool results = false;

            // Stop_Service at the end runs even when the test is not selected, so this start
            // always has a matching stop for the same TestId string.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> List_TestData1 = new List<byte>();
                // The data is the byte list EnumDecodeV_1_3 returns for SRQ plus two bytes: the
                // fixed request value, then one random byte.
                List_TestData1 = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                List_TestData1.Add(0xFA);//Arbitrary request
                // The random byte is the first element of getrandomData(1). ValidateTest never
                // checks it, so any value the tester sends there is accepted.
                List_TestData1.Add(ObjComm.objhelper.getrandomData(1)[0]);
                // Called before the lift and place prompts, so the data is already passed to
                // ObjComm when the receiver is placed back.
                ObjComm.StartTestCase_V_1_3(9, CoilType.CoilType_6_78Mhz, SectionID.RX_SIDE_PART_1A, false, true, List_TestData1, true);


                // The lift prompt uses the 1.93 MHz coil type and the place prompt the 6.78 MHz
                // type used to start the test, separated by WaitFor(500).
                ObjComm.Pol_UserInteractions(TestAction.Lift, CoilType.CoilType_1_93Mhz);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.CoilType_6_78Mhz);

                #region Status Messages
                // Waits with the one-minute delay parameter on the SpecificRequest condition from
                // AddStatusMsgs. The capture is taken only after this returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CoilType_6_78Mhz));

                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return results;
        }
        #endregion

        #region Validate Test
        /// <summary>
        /// Grades only when ModuleHelper.IsManualMode is false; otherwise the result object is left
        /// unchanged and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                // With no captured helper, for example when the test was not selected, the whole
                // test is marked Could Not Validate.
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
        /// TD_8_3_9 : Verify Specific Request/Prop packet
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            // Exceptions from the search or grading are caught below and logged with the test id.
            // Sub-results already added to qITest remain.
            try
            {
                // Sub-result 1 is the request check and sub-result 2 the response check.
                // Sub-result 2 is added only if a request is selected.
                QITestResult m_qitest1 = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult m_qitest2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);
                QIMsg SRQpropmsg = null;
                // Picks the first SpecificRequest, in list order, whose decoded requestfrompwreqvl
                // is 0xFA and whose previous message from GetPrevQImessage is a Configuration
                // packet. For example, a packet with request 0xFA and any second byte qualifies if
                // it follows a Configuration packet.
                List<QIMsg> Query_SRQ_Prop = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);
                foreach (QIMsg m in Query_SRQ_Prop)
                {
                    QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(m.iMsgElements, MsgDecodedEnum.requestfrompwreqvl);
                    if (ele.DecodedVal == 0xFA)
                    {
                        // Selection needs this lookup to return a non-null Configuration message,
                        // not just a matching request byte.
                        QIMsg prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, (MsgCategory)1, 0, m.iMsgInd);//1 cat for the rquest
                        if (prevmsg != null && prevmsg.msgType == MsgType.Configuration)
                        {
                            SRQpropmsg = m;
                            break;
                        }
                    }
                }
                if (SRQpropmsg != null)
                {
                    QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(SRQpropmsg.iMsgElements, MsgDecodedEnum.requestfrompwreqvl);
                    // Re-reads the request field of the selected message. The pass text prints
                    // ParamValue in uppercase hexadecimal with the packet's start time.
                    if (ele.DecodedVal == 0xFA)
                    {
                        m_qitest1.UpdateTestResult(TestResult.CTT_Pass);
                        m_qitest1.UpdateTestDesc("Tester sent SRQ/prop data packet with 0x" + ele.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(SRQpropmsg.dStartTime));
                    }
                    else
                    {
                        m_qitest1.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                        m_qitest1.UpdateTestDesc("Tester unable to send SRQ/prop data packet");
                    }
                    // Links sub-result 1 to the request's global packet index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(m_qitest1, SRQpropmsg.GlobalPktIndex, SRQpropmsg.dStartTime, SRQpropmsg.dStopTime);

                    // Repeats the search loop's lookup to add a description on whether the request
                    // directly followed the Configuration packet.
                    QIMsg prevsrqmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, (MsgCategory)1, 0, SRQpropmsg.iMsgInd);//1 cat for the rquest
                    if (prevsrqmsg.msgType == MsgType.Configuration)
                        m_qitest1.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        m_qitest1.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");

                    // Added before the response lookup, so it survives if that lookup throws.
                    qITest.AddTest(m_qitest1);

                    if (SRQpropmsg != null)
                    {
                        // Looks up, in the same captured list, the message treated as the response
                        // to the selected request.
                        QIMsg respmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SRQpropmsg, MsgDecodedEnum.prop);
                        if (respmsg != null)
                        {
                            // errSSReqRegection passes; errReqRegection and the raw MsgType values
                            // 65535 and 65512 fail. Any other type is Could Not Validate, and the
                            // type name is always written to the description.
                            if (respmsg.msgType == MsgType.errSSReqRegection)
                                m_qitest2.UpdateTestResult(TestResult.CTT_Pass);
                            else if (respmsg.msgType == (MsgType)65535 || respmsg.msgType == MsgType.errReqRegection || respmsg.msgType == (MsgType)65512)
                                m_qitest2.UpdateTestResult(TestResult.CTT_Fail);
                            else
                                m_qitest2.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                            m_qitest2.UpdateTestDesc("Response for SRQ/prop packet is " + respmsg.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(m_qitest2, respmsg.GlobalPktIndex, respmsg.dStartTime, respmsg.dStopTime);
                        }
                        else
                        {
                            // No response at all is reported as Could Not Validate rather than a
                            // failure.
                            m_qitest2.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                            m_qitest2.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        m_qitest2.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        m_qitest2.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                    }
                    qITest.AddTest(m_qitest2);
                }
                else
                {
                    // When no request qualified, only sub-result 1 is recorded and no response is
                    // searched for.
                    m_qitest1.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    m_qitest1.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                    qITest.AddTest(m_qitest1);
                }

            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + "  --> ValidateTest()" + ex); }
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
            List<StatusMessageElement> states = new List<StatusMessageElement>();
            // One SpecificRequest element, using the raw MsgDecodedEnum value 36 as its field,
            // with texts for the received and not-yet-received states; waitforvalidMsgs waits on
            // this condition.
            StatusMessageElement stmg3 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, (MsgDecodedEnum)36);
            stmg3.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            stmg3.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            states.Add(stmg3);
            return new StatusMessage(states, 1);
        }
        #endregion
    }
}
