/*
 * Runs a tester-side Specific Request exchange against a Qi transmitter and then grades the
 * captured packets. ExecuteTestcase builds the request payload, runs the tester sequence with two
 * operator prompts, and waits for the REQRESPONSE packet described by AddStatusMsgs. It then
 * stores the captured messages in qIvalidationhelpers. ValidateTest() later passes the first
 * stored capture to the two-argument overload, which finds the request packet, checks it against
 * the packet before it, grades the reply and adds up to two sub-results to the test's result
 * object. ExecuteTestcase has to run first; if no capture was stored, the test is marked failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_005 : iTestCase
    {
        #region Object Declaration
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject(false); every tester call and message
        /// lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase, one entry per selected run, and read by ValidateTest, which
        /// only ever looks at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion Object Declaration

        #region Constructor

        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_005()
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
            // The service is started before the selection check, so it is started and stopped even
            // when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The SRQ bytes come first and the two bytes below are appended after them, so the
                // order of these three steps sets the payload layout.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);            //mode 4 interface 10
                payload.Add(0x04);  //as per Qi v1.2.4 section 8.3.9 test step 6                                            
                payload.Add(0x0A);  //WPCNG v1.3 section 8.3.9 TD added additional test step 6                                                       
                ObjComm.StartTestCase_V_1_3(9, CoilType.COIL_TX, SectionID.QI_CERT_LOG_SECTION_15, false, true,payload);
                // The operator is prompted only after the tester sequence has been started with
                // the payload.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PLACE_DUT_CENTER, AppFrameWork.CoilType.POWER_TX, true, true);  // After executing Test case prompt the user- move DUT19 from center                          
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.VERIFY_ALLLEDS_ON, CoilType.COIL_TX);
                // Blocks until the packet set up in AddStatusMsgs is seen or the wait ends; what
                // was captured in that time is read on the next line.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only runs when the test is selected, so an unselected run leaves the list empty
                // and ValidateTest reports the capture failure.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_TX));
            }
            // Runs whether or not the test was selected, pairing with Start_Service above.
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
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; any later entries in the list are ignored.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already held by the result object after the overload
                    // has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase stored no capture, for example when the test
                    // was not selected.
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
            bool retval = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_3_9 : Verify Specific Request/rp packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/rp packet", 2);
                QIMsg m_msg = null;

                // Only REQRESPONSE packets are searched; list order decides which one is picked.
                List<QIMsg> qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.REQRESPONSE);
                foreach (var prop in qIMsgs)
                {
                    QIMsgElement m_srq = ObjComm.objhelper.GetQIdecodedElement(prop.iMsgElements, MsgDecodedEnum.MODE);
                    QIMsgElement m_SRQinerf = ObjComm.objhelper.GetQIdecodedElement(prop.iMsgElements, MsgDecodedEnum.INTERFACE_READ);
                    // A candidate must decode to MODE 0x04 and INTERFACE_READ 0x05; packets
                    // missing either element are skipped.
                    if (m_srq != null && m_srq.DecodedVal == (int)0x04 && m_SRQinerf != null && m_SRQinerf.DecodedVal == (int)0x05)
                    {
                        // Looks back from the candidate's index for an EXTENDED_CONFIGURATION
                        // signal packet; the first candidate with such a packet before it is taken
                        // and the loop stops.
                        QIMsg m_CFGep = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.EXTENDED_CONFIGURATION, MsgCategory.SIGNAL, 0, prop.iMsgInd);
                        if (m_CFGep != null && m_CFGep.msgType == MsgType.EXTENDED_CONFIGURATION)
                        {
                            m_msg = prop;
                            break;
                        }

                    }
                }
                // When no candidate qualifies, only sub-result 1 is added, as a fail, and no
                // response check is made.
                if ((m_msg != null))
                {
                    QIMsgElement m_SRQ = ObjComm.objhelper.GetQIdecodedElement(m_msg.iMsgElements, MsgDecodedEnum.MODE);
                    QIMsgElement m_SRQinerf = ObjComm.objhelper.GetQIdecodedElement(m_msg.iMsgElements, MsgDecodedEnum.INTERFACE_READ);
                    if (m_SRQ != null && m_SRQ.DecodedVal == (int)0x04 && m_SRQinerf != null && m_SRQinerf.DecodedVal == (int)0x05)
                    {
                        qITest1.UpdateTestResult(TestResult.PASS);
                        // ParamValue is printed in hex, so a value of 5 appears as "0x5".
                        qITest1.UpdateTestDesc("Tester sent SRQ/rp data packet with payload as 0x" + m_SRQinerf.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(m_msg.dStartTime));
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.FAIL);
                        qITest1.UpdateTestDesc("Tester unable to send SRQ/rp data packet");

                    }

                    // Links sub-result 1 to the request packet's global index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(qITest1, m_msg.GlobalPktIndex, m_msg.dStartTime, m_msg.dStopTime);

                    // Repeats the lookback from the selected packet's index and adds to the
                    // description of sub-result 1.
                    QIMsg m_CFGMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.EXTENDED_CONFIGURATION, MsgCategory.SIGNAL, 0, m_msg.iMsgInd);
                    if (m_CFGMsg.msgType == MsgType.EXTENDED_CONFIGURATION)
                        qITest1.UpdateTestDesc("SRQ/rp data packet is sent next immediate to CFG/ep packet");
                    else
                        qITest1.UpdateTestDesc("SRQ/rp data packet is not sent next immediate to CFG/ep packet");

                    qITest.AddTest(qITest1);

                    if (m_msg != null)
                    {
                        // The reply is matched to the request through the REQUEST_RESPONSE_ID
                        // element.
                        QIMsg qIMsgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, m_msg, MsgDecodedEnum.REQUEST_RESPONSE_ID);
                        if (qIMsgResponse != null)
                        {
                            // A NAK is the passing reply here; PING, ACK or ND leave the step
                            // NOT_TESTED, and any other reply type fails it.
                            if (qIMsgResponse.msgType == MsgType.IPP_NAK)
                                qITest2.UpdateTestResult(TestResult.PASS);
                            else if (qIMsgResponse.msgType == MsgType.PING || qIMsgResponse.msgType == MsgType.IPP_ACK || qIMsgResponse.msgType == MsgType.ND)
                                qITest2.UpdateTestResult(TestResult.NOT_TESTED);
                            else
                                qITest2.UpdateTestResult(TestResult.FAIL);

                            qITest2.UpdateTestDesc("Response for SRQ/rp packet is " + qIMsgResponse.msgType.ToString());
                            // Links sub-result 2 to the reply packet rather than to the request.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest2, qIMsgResponse.GlobalPktIndex, qIMsgResponse.dStartTime, qIMsgResponse.dStopTime);
                        }
                        else
                        {
                            // With no matched reply, sub-result 2 fails; sub-result 1 has already
                            // been added by this point.
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest2.UpdateTestDesc("No response was generated for SRQ/rp packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qITest2.UpdateTestDesc("Tester unable to send SRQ/rp packet ,Verify the setup and rerun");
                        qITest2.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(qITest2);
                }
                else
                {
                    qITest1.UpdateTestDesc("Tester unable to send SRQ/rp data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qITest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; the sub-results added before it stay on the result
                // object and false is returned.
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
            // Sets up one expected REQRESPONSE packet, decoded by INTERFACE_READ, for
            // waitforvalidMsgs to wait on.
            StatusMessageElement SrqRP = new StatusMessageElement(MsgType.REQRESPONSE, false, 1, MsgDecodedEnum.INTERFACE_READ);  //status,count,part,decode
            SrqRP.strReceivedExpData = "Tester sent SRQ/RP data packet.";
            // Shown to the operator while the packet has not yet arrived.
            SrqRP.strNotreceivedExpData = "Tester yet to send SRQ/RP data packet, please adjust the coil!";
            Status.Add(SrqRP);         
            // Returns a status message with this single element.
            return new StatusMessage(Status);
        }
        #endregion Public Methods
    }
}
