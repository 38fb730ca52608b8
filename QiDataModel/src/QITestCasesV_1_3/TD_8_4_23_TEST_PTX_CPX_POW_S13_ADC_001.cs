/*
 * Runs one transmitter test in two stages that share the qIvalidationhelpers list. ExecuteTestcase
 * first asks the operator whether the transmitter supports authentication. If the answer is No and
 * the case is selected, it loops a custom type 37 packet through the tester and runs the coil
 * removal and data-collection prompts. It then waits for the status messages from AddStatusMsgs
 * and stores the captured messages as one validation helper. ValidateTest must run afterwards. It
 * checks the first stored capture and adds numbered sub-results for the phase, for the packet
 * parameter and its timing, and for the responses to the type 37 packets.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_23_TEST_PTX_CPX_POW_S13_ADC_001 : iTestCase
    {
        #region variables
        /// <summary>
        /// Holds the tester communication object that every capture and lookup step goes through.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// The caller must set this before ExecuteTestcase or ValidateTest, because both read it
        /// without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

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

        List<QIvalidationhelper>  _qivalidation= null;
        #endregion
        public TD_8_4_23_TEST_PTX_CPX_POW_S13_ADC_001()
        {
            // The constructor fetches the communication object here, so a new instance can be used
            // before ObjComm is ever assigned.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();            
            // The list starts empty so that ValidateTest can tell from Count whether
            // ExecuteTestcase captured anything.
            _qivalidation = new List<QIvalidationhelper>();          
        }
        public bool ExecuteTestcase()
        {
            bool flag = false;
            // Answering Yes skips capture and marks the case Pass, because it only applies to
            // transmitters without authentication.
            var retVal = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?","", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
            if (retVal == DialogResult.No)
            {
                m_ObjComm.Start_Service(testCase.TestId, null);
                // An unselected case captures nothing but still reaches Stop_Service, so the
                // service started above is always stopped.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<TeldeVio.QiPacket> lstCustomPktCmds = new List<TeldeVio.QiPacket>();
                    // One custom packet of type 37 with payload 0x10 0x0F is looped by the tester;
                    // no preamble is sent.
                    QiPacket _cusPkt = new QiPacket(3, (byte)0, (byte)37);
                    _cusPkt.payload = new List<byte>() { 0x10, 0x0F };
                    _cusPkt.PreambleCount = 0;
                    lstCustomPktCmds.Add(_cusPkt);
                    // The same coil type goes to StartTestCase_V_1_3 and to the data-collection
                    // prompt, and the helper below records it again.
                    CoilType _coilType = CoilType.X42mm_Ver_1_2_3;
                    // The previous test case is cleared before the custom packet is queued and
                    // before the new case starts.
                    m_ObjComm.objTester.ClearPrevTestCase();
                    m_ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.NONE, lstCustomPktCmds);
                    m_ObjComm.StartTestCase_V_1_3(52, _coilType, SectionID.Sec10_3_2_1, true);
                    // The operator removes the coil, and data collection is prompted 500 ms later
                    // with the test coil.
                    m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.RemoveCoil, AppFrameWork.CoilType.Free);
                    m_ObjComm.WaitFor(500);
                    m_ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Datacollection, _coilType);
                    // Blocks until the AddStatusMsgs elements are seen or the two-minute delay
                    // runs out.
                    m_ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // ValidateTest reads only the first entry of this list.
                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.X42mm_Ver_1_2_3));
                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // The No branch leaves the result unset, but this branch writes PASS. ValidateTest
                // therefore keeps the PASS even though nothing was captured.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 PTx's not supporting Authentication");
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
            }           
            return flag;
        }

        public bool ValidateTest()
        {
            bool flag = false;
            if (!ModuleHelper.IsManualMode)
            {
                // A case with no capture becomes FAIL only if it is not already PASS from the Yes
                // answer in ExecuteTestcase.
                if (qIvalidationhelpers.Count > 0)
                {
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                
                else if (!(testCase.TestResultObject.TestResult == TestResult.PASS))
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            // The overload never sets isTestPassed, so this method always returns false. The
            // verdict is carried by the test result object.
            return flag;
        }

        #region Testcase specific code
        /// <summary>
        /// Adds sub-results 1 and 2, plus either one to five sub-results numbered 3 or a single
        /// failed 3, to qITest. If the phase is not found, no sub-result 3 is added. An exception
        /// is only logged, so anything added before it stays.
        /// </summary>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper )
        {
            bool isTestPassed = false;
            try
            {
                // Phase value 3 is cast to Phase_Type for the phase lookup.
                byte customMode_PowTrasnPhase = 3;
                QITestResult testSubobj1 = new QITestResult("TD_8_4_23 : Verify Power Transfer Phase", 1);
                QITestResult testSubobj2 = new QITestResult("TD_8_4_23 : Verify ADC/auth packet", 2);
                // Stays null unless the phase is found, because each branch of the response check
                // creates its own instance.
                QITestResult testSubobj3 = null;
                // The phase must contain a type 37 packet.
                QIPhaseControl powTransfPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, (Phase_Type)customMode_PowTrasnPhase, 0, 0, (MsgType)37);
                
                if (powTransfPhase != null)
                {
                    testSubobj1.UpdateTestResult(TestResult.PASS);                   
                    // The first RP packet with field 24 equal to 0 marks the reference time for
                    // the ADC timing window.
                    QIMsg msgPT = m_ObjComm.objhelper.GetExpectedQIMessage(powTransfPhase.qIMsgs, (MsgType)64561, (MsgDecodedEnum)24, 0);                    
                    // Looks for a type 37 packet whose decoded field 25 equals 2. It is searched
                    // in the same phase messages as the RP packet above it.
                    QIMsg msg = m_ObjComm.objhelper.GetExpectedQIMessage(powTransfPhase.qIMsgs, (MsgType)37, (MsgDecodedEnum)25, 2);
                    if (msg != null)
                    {
                        // Field 26 must decode to 0x0F, the same value as the second payload byte
                        // looped in ExecuteTestcase.
                        QIMsgElement msgele = m_ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, (MsgDecodedEnum)26);
                        if (msgele == null || msgele.DecodedVal != 0x0F)
                            testSubobj2.UpdateTestResult(TestResult.FAIL);
                        else
                            testSubobj2.UpdateTestResult(TestResult.PASS);
                        // Ties sub-result 2 to the packet's index and start and stop times, so the
                        // result points at that packet in the capture.
                        ModuleHelper.Map_TestResult_Index_Timing(testSubobj2, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        // This runs when msgele is null as well, so the description is built in
                        // either case.
                        testSubobj2.UpdateTestDesc("Tester set ADC/auth parameter to " + (msgele == null ? "none" : "0x" + msgele.ParamValue.ToString("X")) + " expected is 0x0F.");
                    }
                    else
                    {
                        testSubobj2.UpdateTestResult(TestResult.FAIL);
                        testSubobj2.UpdateTestDesc("Tester failed to send ADC data packet.");
                        // testSubobj2 is added here and again after the phase check, so on this
                        // path it appears twice in qITest.
                        qITest.AddTest(testSubobj2);
                    }
                    // If the RP/0 packet is missing, the timing check is skipped and the parameter
                    // verdict above stands.
                    if((msgPT!=null  && msg!=null))
                    {
                        // The window is exclusive at both ends: with RP/0 at 10.0, an ADC packet
                        // must start after 11.0 and before 15.0. This result overwrites the
                        // parameter check above it.
                        if ((msg.dStartTime < (msgPT.dStartTime + 5)) && (msg.dStartTime > (msgPT.dStartTime + 1)))
                            testSubobj2.UpdateTestResult(TestResult.PASS);
                        else
                            testSubobj2.UpdateTestResult(TestResult.FAIL);
                      
                        // This replaces the parameter description set earlier, so only the timing
                        // message remains when both packets exist.
                        testSubobj2.UpdateTestDesc("ADC packet is observed at " + ModuleHelper.FormatTime(msg.dStartTime) + " Limits[ " + ModuleHelper.FormatTime((msgPT.dStartTime + 1)) + "~" + ModuleHelper.FormatTime((msgPT.dStartTime + 5)) + " ]");
                    }
                    // Collects every type 37 packet in the phase. The response checks below index
                    // into this list.
                    List<QIMsg> lstpkts = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(powTransfPhase.qIMsgs, (MsgType)37);
                   
                    // Exactly the first five ADC packets are checked for responses, each with its
                    // own numbered sub-result.
                    if (lstpkts.Count >= 5)
                    {
                        // Gives each per-packet sub-result its own number, from 1 to 5.
                        int iterCount = 1;
                        // With exactly 5 packets, count 4 fails the guard, so four intervals are
                        // checked. With 6 or more packets, five intervals are checked.
                        for (int count = 0; count < 5; count++)
                        {
                            // The guard stops at the last packet so the pair lookup never reads
                            // past the list, and the interval between neighbours is checked
                            // against 3.
                            if (count + 1 < lstpkts.Count)
                                m_ObjComm.objhelper.validateTimingbetweenMsgs(testSubobj2, lstpkts[count], lstpkts[count + 1], 3);
                            testSubobj3 = new QITestResult(string.Format("TD_8_4_23 : Verify Response of ADC/auth packet - {0}",iterCount++), 3);
                            
                            // Searches the phase messages for the response to this packet, using
                            // decoded field 124.
                            QIMsg respMsg = m_ObjComm.objhelper.GetQImessageResponse(powTransfPhase.qIMsgs, lstpkts[count], (MsgDecodedEnum)124);
                            if (respMsg != null )
                            {
                                // 65535 and 65513 count as Pass, any other response type is a
                                // Warning, and no response at all is a Fail.
                                if ((respMsg != null && respMsg.msgType == (MsgType)65535) || (respMsg != null && respMsg.msgType == (MsgType)65513))
                                    testSubobj3.UpdateTestResult(TestResult.PASS);
                                else
                                    testSubobj3.UpdateTestResult(TestResult.WARNING);
                                testSubobj3.UpdateTestDesc("Response generated for ADC/auth data packet is " + respMsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(respMsg.dStartTime));

                                // Points the sub-result at the response packet rather than at the
                                // ADC packet it answers.
                                ModuleHelper.Map_TestResult_Index_Timing(testSubobj3, respMsg.GlobalPktIndex, respMsg.dStartTime, respMsg.dStopTime);
                            }
                            else
                            {
                                testSubobj3.UpdateTestResult(TestResult.FAIL);
                                // With no response, the ADC packet's own start time goes into the
                                // description.
                                testSubobj3.UpdateTestDesc("No response is generated for ADC/auth data packet at " + ModuleHelper.FormatTime(lstpkts[count].dStartTime));
                            }
                            qITest.AddTest(testSubobj3);
                        }
                    }
                    else
                    {
                        // A single failed sub-result replaces the five per-packet results when
                        // fewer than five packets were found.
                        testSubobj3 = new QITestResult("TD_8_4_23 : Verify Response of ADC/auth packet", 3);
                        testSubobj3.UpdateTestResult(TestResult.FAIL);
                        testSubobj3.UpdateTestDesc("Tester unable to send atleast 5 ADC packets to take the responses.");
                        qITest.AddTest(testSubobj3);
                    }
                }
                else
                {
                    testSubobj1.UpdateTestResult(TestResult.FAIL);
                    testSubobj1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADC packet.");
                }
                // On the failed-phase path testSubobj2 is still added, unchanged.
                qITest.AddTest(testSubobj1);
                qITest.AddTest(testSubobj2);

            }
            catch (Exception ex)
            {
              // The error is only logged and the method still returns false, so the outcome
              // depends on what was already added to qITest.
              FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return isTestPassed;

        }

       

        #endregion
        /// <summary>
        /// Builds the two conditions that waitforvalidMsgs waits on during capture, ordered by
        /// their index arguments 1 and 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstElements = new List<StatusMessageElement>();
            // The first element waits for a type 3 packet, which its texts describe as
            // communication being established.
            StatusMessageElement _status1 = new StatusMessageElement((MsgType)3, false, 1, (MsgDecodedEnum)124);
            _status1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            _status1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstElements.Add(_status1);

            // The second status waits for any type 37 packet.
            StatusMessageElement _status2 = new StatusMessageElement((MsgType)37, false, 2, (MsgDecodedEnum)124);
            _status2.strReceivedExpData = "Tester sent ADC data packet.";
            _status2.strNotreceivedExpData = "Tester yet to send ADC data packet, please adjust the coil!";
            lstElements.Add(_status2);

            // The count of 2 matches the two elements in the list.
            StatusMessage _Statusmsgs = new StatusMessage(lstElements, 2);
            return _Statusmsgs;
        }
    }
}
