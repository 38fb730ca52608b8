using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using static AppFrameWork.FWAppObj;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that injects proprietary packet 0xC4 after CFG/ep. Here an ACK reply passes, and
    /// NAK, PING or ND are graded not-tested.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_041 : iTestCase
    {
        #region Object Declaration
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion Object Declaration

        #region Constructor

        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_041()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }


        #endregion Constructor

        #region Properties

        public QiDataModel.TestCaseDetails testCase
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
        /// This propert is used to access the communication object from the test case object.
        /// Don't modify/change this property declaration
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        /// <summary>
        /// This property will be used for the test case validation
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
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Main hook point. This method will be called by the host application to start testcase execution
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The header byte 0xC4 goes first and UpdatePayload supplies the remaining bytes
                // for that header. ValidateTest finds the packet through MsgType.Proprietary_0xC4.
                List<byte> payload = new List<byte>() { 0xC4 };                  //WPCNG v1.3 section 8.3.9 TD added additional test step 5 
                payload.AddRange(ObjComm.objhelper.UpdatePayload(0xC4));
                ObjComm.StartTestCase_V_1_3(9, CoilType.COIL_TX, SectionID.QI_CERT_LOG_SECTION_15, false, true, payload);                                            
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PLACE_DUT_CENTER, AppFrameWork.CoilType.POWER_TX, true, true);  // After executing Test case prompt the user- move DUT19 from center                          
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.VERIFY_ALLLEDS_ON, CoilType.COIL_TX);
                // Waits up to one minute for a Proprietary_196 packet to be captured, then stores
                // whatever was collected.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_TX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retval;
        }
        /// <summary>
        /// Once execute will call the Validate from to check if the test is pass/fail
        /// </summary>
        /// <returns> returns true, if test is pass else false</returns>
        public bool ValidateTest()
        {
            bool retval = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated, and the aggregate result is re-applied
                    // from the sub-results.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// This method used to validate the all the mesg in case
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelpers">this is latest list to validate the execution test case messages</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // retval is never set true, so the outcome must be read from qITest.
            bool retval = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_3_9 : Verify Proprietary/16 packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/16 packet", 2);
                QIMsg m_msg = null;

                // The first Proprietary_196 packet that has a CFG/ep earlier in the capture is
                // chosen. Later repeats are ignored.
                List<QIMsg> qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0xC4);
                foreach (var prop in qIMsgs)
                {
                    QIMsg m_CFG = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.EXTENDED_CONFIGURATION, MsgCategory.SIGNAL, 0, prop.iMsgInd);
                    if (m_CFG != null && m_CFG.msgType == MsgType.EXTENDED_CONFIGURATION)
                    {
                        m_msg = prop;
                        break;
                    }
                }
                if ((m_msg != null))
                {
                        // Finding the packet after CFG/ep is itself the pass condition for the
                        // send check. No payload content is inspected.
                        qITest1.UpdateTestResult(TestResult.PASS);
                        qITest1.UpdateTestDesc("Tester sent Proprietary/16 data packet at " + ModuleHelper.FormatTime(m_msg.dStartTime));

                    QIMsg m_CFGMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.EXTENDED_CONFIGURATION, MsgCategory.SIGNAL, 0, m_msg.iMsgInd);
                    // The CFG/ep lookup is repeated without a null check. It succeeded in the loop
                    // for the same index, and any exception ends in the catch.
                    if (m_CFGMsg.msgType == MsgType.EXTENDED_CONFIGURATION)
                        qITest1.UpdateTestDesc("Proprietary/16 data packet is sent next immediate to CFG/ep packet");
                    else
                        qITest1.UpdateTestDesc("Proprietary/16 data packet is not sent next immediate to CFG/ep packet");
                    ModuleHelper.Map_TestResult_Index_Timing(qITest1, m_msg.GlobalPktIndex, m_msg.dStartTime, m_msg.dStopTime);
                    qITest.AddTest(qITest1);

                    if (m_msg != null)
                    {
                        // The response is paired through the request/response ID, not by packet
                        // order.
                        QIMsg qIMsgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, m_msg, MsgDecodedEnum.REQUEST_RESPONSE_ID);
                        if (qIMsgResponse != null)
                        {
                            // The opposite grading from the SRQ test: this packet must be
                            // accepted, so an ACK passes and a NAK is not-tested.
                            if (qIMsgResponse.msgType == MsgType.IPP_ACK)
                                qITest2.UpdateTestResult(TestResult.PASS);
                            else if (qIMsgResponse.msgType == MsgType.PING || qIMsgResponse.msgType == MsgType.IPP_NAK || qIMsgResponse.msgType == MsgType.ND)
                                qITest2.UpdateTestResult(TestResult.NOT_TESTED);
                            else
                                qITest2.UpdateTestResult(TestResult.FAIL);

                            qITest2.UpdateTestDesc("Response for Proprietary/16 packet is " + qIMsgResponse.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qITest2, qIMsgResponse.GlobalPktIndex, qIMsgResponse.dStartTime, qIMsgResponse.dStopTime);
                        }
                        else
                        {
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest2.UpdateTestDesc("No response was generated for Proprietary/16 packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qITest2.UpdateTestDesc("Tester unable to send Proprietary/16 packet ,Verify the setup and rerun");
                        qITest2.UpdateTestResult(TestResult.FAIL);

                    }
                    qITest.AddTest(qITest2); 
                }
                else
                {
                    // Without a qualifying packet only qITest1 is reported, and it is failed.
                    qITest1.UpdateTestDesc("Tester unable to send Proprietary/16 data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qITest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so partial sub-results remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// this method is used to remove the status messages and forced some messages that has issue.
        /// User can have their own logic to collect the data. Once all the packets are collected, PE will automatically stop
        /// the sniffer and this method will not be called
        /// </summary>
        /// <param name="ObjQMsgs"></param>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Status = new List<StatusMessageElement>();
            // Collection watches for one Proprietary_196 packet with its request/response ID
            // decoded.
            StatusMessageElement Propriy16 = new StatusMessageElement(MsgType.Proprietary_0xC4, false, 1, MsgDecodedEnum.REQUEST_RESPONSE_ID);  //status,count,part,decode
            Propriy16.strReceivedExpData = "Tester sent Proprietary 0xC4 data packet.";
            Propriy16.strNotreceivedExpData = "Tester yet to send Proprietary 0xC4 data packet, please adjust the coil!";
            Status.Add(Propriy16);
            return new StatusMessage(Status);
        }
        #endregion Public Methods
    }
}
