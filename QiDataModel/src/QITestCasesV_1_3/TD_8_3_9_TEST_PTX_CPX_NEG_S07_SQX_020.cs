/*
 * Has the tester send a Specific Request packet whose request byte is 0xFB, followed by one random
 * byte, after a Configuration packet, then grades the capture. ExecuteTestcase starts the service,
 * passes the data to ObjComm, prompts the user to lift and place the receiver, waits on the
 * condition from AddStatusMsgs, and stores the capture in qIvalidationhelpers. ValidateTest must
 * be called afterwards and reads only the first stored helper. It checks only the 0xFB request
 * field, ignores the random byte, and passes the response sub-result only for errSSReqRegection.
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
    /// Both ExecuteTestcase and ValidateTest read testCase.TestId and testCase.TestResultObject, so
    /// testCase must be assigned first.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_020 : iTestCase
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
        /// The constructor sets it from QI_TesterCommCfg.GetTesterCommCfgObject(false). Every
        /// packet send, wait and lookup in this class goes through it.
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
        /// ExecuteTestcase appends one entry for each selected run, and ValidateTest grades only
        /// index 0.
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
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_020()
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

            // The matching Stop_Service below runs whether or not the test is selected, keyed by
            // the same TestId string.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> List_TestData1 = new List<byte>();

                // The data is the SRQ byte list from EnumDecodeV_1_3 followed by the fixed request
                // byte and one random byte.
                List_TestData1 = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                List_TestData1.Add(0xFB);//Arbitrary request
                // Taken from getrandomData(1)[0]. Validation never compares this byte, so the
                // request field alone decides a match.
                List_TestData1.Add(ObjComm.objhelper.getrandomData(1)[0]);
                // Runs before the lift and place prompts, so ObjComm already holds the data when
                // the receiver is placed again.
                ObjComm.StartTestCase_V_1_3(9, CoilType.CoilType_6_78Mhz, SectionID.RX_SIDE_PART_1A, false, true, List_TestData1, true);



                // The lift uses the 1.93 MHz coil type, and the placement after WaitFor(500) uses
                // the 6.78 MHz type the test was started with.
                ObjComm.Pol_UserInteractions(TestAction.Lift, CoilType.CoilType_1_93Mhz);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.CoilType_6_78Mhz);

                #region Status Messages
                // Waits with the one-minute delay parameter on the SpecificRequest condition built
                // by AddStatusMsgs before the messages are collected.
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
        /// In manual mode (ModuleHelper.IsManualMode) nothing is graded and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list, for example after an unselected run, marks the test Could Not
                // Validate with a hint to check the setup.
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

            // Any exception in the search or grading is logged with the test id by the catch
            // below, and sub-results added before it stay recorded.
            try
            {
                QITestResult m_qitest1 = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult m_qitest2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);

                QIMsg SRQpropmsg = null;
                // Keeps the first SpecificRequest, in list order, with requestfrompwreqvl decoded
                // as 0xFB and a Configuration packet returned by GetPrevQImessage before it. A
                // packet with 0xFB and any second byte qualifies, but one without a Configuration
                // packet before it is skipped.
                List<QIMsg> Query_SRQ_Prop = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SpecificRequest);
                foreach (QIMsg m in Query_SRQ_Prop)
                {
                    QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(m.iMsgElements, MsgDecodedEnum.requestfrompwreqvl);
                    if (ele.DecodedVal == 0xFB)
                    {
                        // A non-null Configuration result from this lookup is required; a matching
                        // request byte alone does not select the message.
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
                    // Re-reads the request field so the pass text can print ParamValue in
                    // uppercase hexadecimal alongside the start time.
                    if (ele.DecodedVal == 0xFB)
                    {
                        m_qitest1.UpdateTestResult(TestResult.CTT_Pass);
                        m_qitest1.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + ele.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(SRQpropmsg.dStartTime));
                    }
                    else
                    {
                        m_qitest1.UpdateTestResult(TestResult.CTT_Could_Not_Validate);
                        m_qitest1.UpdateTestDesc("Tester unable to send SRQ/prop data packet");
                    }
                    // Ties sub-result 1 to the request's global packet index and start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(m_qitest1, SRQpropmsg.GlobalPktIndex, SRQpropmsg.dStartTime, SRQpropmsg.dStopTime);

                    // The same lookup as in the search loop, used here to add a description on
                    // whether the request came right after the Configuration packet.
                    QIMsg prevsrqmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, (MsgCategory)1, 0, SRQpropmsg.iMsgInd);//1 cat for the rquest
                    if (prevsrqmsg.msgType == MsgType.Configuration)
                        m_qitest1.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        m_qitest1.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");

                    // Sub-result 1 is stored before the response is searched for, so it remains
                    // even if that search throws.
                    qITest.AddTest(m_qitest1);

                    if (SRQpropmsg != null)
                    {
                        // Finds the message treated as the response to the selected request within
                        // the same capture.
                        QIMsg respmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SRQpropmsg, MsgDecodedEnum.prop);
                        if (respmsg != null)
                        {
                            // errSSReqRegection passes; errReqRegection and the raw MsgType values
                            // 65535 and 65512 fail. Any other type is Could Not Validate, and the
                            // description always names the response type.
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
                            // A missing response is reported as Could Not Validate with a setup
                            // hint, not as a failure.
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
                    // No qualifying request was found, so sub-result 1 alone is added and no
                    // response is examined.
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
            // One SpecificRequest element tied to the raw MsgDecodedEnum value 36, with texts for
            // the received and still-missing states; this is the condition waitforvalidMsgs waits
            // on.
            StatusMessageElement stmg3 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, (MsgDecodedEnum)36);
            stmg3.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            stmg3.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            states.Add(stmg3);
            return new StatusMessage(states, 1);
        }
        #endregion
    }
}
