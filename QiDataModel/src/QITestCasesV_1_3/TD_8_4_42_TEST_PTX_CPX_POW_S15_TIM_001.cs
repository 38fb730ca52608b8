/*
 * Runs and judges one tester scenario: the tester loops a fixed packet with payload 51, and the
 * capture is checked for how quickly messages follow each DSR/Poll packet. ExecuteTestcase arms
 * the loop and starts the session on the first PTx coil. It then prompts the operator to adjust
 * and remove the coil, waits on the expectations from AddStatusMsgs, and stores the capture in
 * qIvalidationhelpers. ValidateTest reads the first capture, limits itself to the power transfer
 * phase, and checks the first DSR against a CED and the DSR spacing. It then measures the gap from
 * the end of each of the first five DSRs to the start of its reply against the limits in
 * QIProtocolTimeParams. The capture list is the only link between the two methods, so execution
 * must come first.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned by the test manager before either method runs, because both use it
    /// without a null check.
    /// </summary>
    class TD_8_4_42_TEST_PTX_CPX_POW_S15_TIM_001 : iTestCase
    {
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
        /// <summary>
        /// Replaced in the constructor by the object from GetTesterCommCfgObject.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        // Test case part of the TestManager, Parent Class
        TestCaseDetails testObj = null;
        /// <summary>
        /// An empty list after execution makes ValidateTest record the capture failure in automatic
        /// mode.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_42_TEST_PTX_CPX_POW_S15_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool boolRetVal = false;
            // Paired with Stop_Service at the end, which runs even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region Set Common Tester message to DSR/Poll packet
                List<QiPacket> lstTesterMsg = new List<QiPacket>();
                // The packet has fixed header values and a one-byte payload of 51, which the DSR
                // lookup below asks for again.
                QiPacket pkt = new QiPacket(3, (byte)0, (byte)21);
                pkt.payload = new List<byte>() { (byte)51 };
                pkt.PreambleCount = 0;
                lstTesterMsg.Add(pkt);
                // The previous case is cleared before the new loop is armed, and both happen ahead
                // of the session start.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues._0, lstTesterMsg);
                #endregion
                #region Step 2 - Start Tx with PRU Coil Z1 and Wait For BSUT To Send SS0 PING,IDEN,CONF
                CoilType PTxType = CoilType.PTx_COIL1;
                // The same coil type goes to the removal prompt and to the stored capture.
                ObjComm.StartTestCase_V_1_3(52, PTxType);
                #endregion
                #region Step 3 - Wait and Remove Coil From Charging Surface
                // The operator adjusts the PRU coil first, then after WaitFor(500) removes the PTx
                // coil.
                ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.PRU_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, PTxType);
                #endregion
                #region Step 4 - Wait For Valid Messages
                // Waits against the two AddStatusMsgs expectations with 10, 180 and the current
                // iFWmsupdateCount.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only index 0 of this list is validated later.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, PTxType));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId);
            return boolRetVal;
        }
        public bool ValidateTest()
        {
            bool boolRetVal = false;
            // In manual mode nothing is validated and false is returned.
            if(!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    boolRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else { testCase.TestResultObject.UpdateTestResult(TestResult.FAIL); testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run"); }
            }
            
            return boolRetVal;
        }
        /// <summary>
        /// Follows the DSR reply-type check except for result 3, which here measures timing instead
        /// of reply type. Every search stays inside the power transfer phase's messages.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolRetVal = false;
            try
            {
                #region Init 
                QITestResult qiPhase_PT = new QITestResult("TD_8_4_42 : Verify Power Transfer Phase", 1);
                QITestResult packetID = new QITestResult("TD_8_4_42 : Verify DSR/Poll packet", 2);
                QITestResult respID = new QITestResult("TD_8_4_42 : Verify T_Response of DSR/Poll packet", 3);
                // The power transfer phase is found with the extra arguments 0 and 10.
                QIPhaseControl qIPhase_PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);
                #endregion
                if (qIPhase_PT != null)
                {
                    qiPhase_PT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qiPhase_PT);
                    #region ID-Packet Validation
                    QIMsg qiiden = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_PT.qIMsgs, MsgType.CED, MsgDecodedEnum.CED);
                    QIMsg qimsg = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_PT.qIMsgs, MsgType.DataStreamResponse, MsgDecodedEnum.DSR_POLL, 51);
                    // If no CED is found, packetID fails with the RP/0 text, since the DSR window
                    // is measured from the CED.
                    if (qiiden != null)
                    {
                        if (qimsg != null)
                        {
                            // The window is open at both ends. With the CED at 40, a DSR starting
                            // at 44.9 passes, but one at 45 fails.
                            if (((qimsg.dStartTime < qiiden.dStartTime + 5) && (qimsg.dStartTime > qiiden.dStartTime + 1)))
                                packetID.UpdateTestResult(TestResult.PASS);
                            else
                                packetID.UpdateTestResult(TestResult.FAIL);
                            packetID.UpdateTestDesc("DSR packet is observed at " + ModuleHelper.FormatTime(qimsg.dStartTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime(qiiden.dStartTime + 1, Units.MS) + "~" + ModuleHelper.FormatTime(qiiden.dStartTime + 5, Units.MS) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(packetID, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime);
                        }
                        else
                        {
                            packetID.UpdateTestResult(TestResult.FAIL);
                            packetID.UpdateTestDesc("Tester unable to send DSR/Poll data packet .");
                        }
                    }
                    else
                    {
                        packetID.UpdateTestResult(TestResult.FAIL);
                        packetID.UpdateTestDesc("Tester unable to send RP/0 data packet .");
                    }
                    // Gathers all DataStreamResponse messages in the phase for the spacing check
                    // and the response loop.
                    List<QIMsg> Pwrtxqimsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase_PT.qIMsgs, MsgType.DataStreamResponse);
                    // packetID goes through the consecutive timing check with 3000 and 2000 before
                    // being added to qITest.
                    ObjComm.objhelper.ValidateConsecutivePacketTiming(packetID, Pwrtxqimsg, 3000, 2000);
                    #endregion
                    qITest.AddTest(packetID);
                    // A new QIProtocolTimeParams supplies the t_Response_min and t_Response_max
                    // limits used in the loop.
                    QIProtocolTimeParams objQITiming = new QIProtocolTimeParams();
                    if (Pwrtxqimsg.Count >= 5) // limiting to five responses for the DSR
                    {
                        double response_time = 0;
                        // Only the first five DSRs are timed, each producing its own result.
                        for (int iD = 0; iD < 5; iD ++)
                        {
                            respID = new QITestResult("TD_8_4_42 : Verify T_Response of DSR/Poll packet", 3);
                            QIMsg qiresp = ObjComm.objhelper.GetQImessageResponse(qIPhase_PT.qIMsgs, Pwrtxqimsg[iD], MsgDecodedEnum.NONE);
                            if (qiresp != null)
                            {
                                // The gap runs from the DSR's stop time to the reply's start time.
                                // For example, a stop at 1000.0 and a reply start at 1003.5 give
                                // 3.5.
                                response_time = qiresp.dStartTime - Pwrtxqimsg[iD].dStopTime;
                                // Both limits are inclusive, so a gap exactly equal to
                                // t_Response_min or t_Response_max passes.
                                if (response_time <= objQITiming.t_Response_max && response_time >= objQITiming.t_Response_min)
                                    respID.UpdateTestResult(TestResult.PASS);
                                else
                                    respID.UpdateTestResult(TestResult.FAIL);
                                // The description prints the measured gap next to the DSR's start
                                // time, not the reply's.
                                respID.UpdateTestDesc("Measured T_response for DSR/poll packet is " + ModuleHelper.FormatTime(response_time, Units.MS) + " at " + ModuleHelper.FormatTime(Pwrtxqimsg[iD].dStartTime, Units.MS));
                                ModuleHelper.Map_TestResult_Index_Timing(respID, qiresp.GlobalPktIndex, qiresp.dStartTime, qiresp.dStopTime);
                            }
                            else
                            {
                                // With no reply, the result fails without mapping a packet index
                                // or timing.
                                respID.UpdateTestResult(TestResult.FAIL);
                                respID.UpdateTestDesc("No response is generated for DSR/Poll data packet at " + ModuleHelper.FormatTime(Pwrtxqimsg[iD].dStartTime, Units.MS));
                            }
                            qITest.AddTest(respID);
                        }
                    }
                    else
                    {
                        // With fewer than five DSRs, no gaps are measured and this single failure
                        // is added.
                        respID.UpdateTestResult(TestResult.FAIL);
                        respID.UpdateTestDesc("Tester failed to send atleast 5 DSR/Poll data packets");
                        qITest.AddTest(respID);
                    }
                }
                else
                {
                    // No phase means only this failure is added, with no packet or timing results.
                    qiPhase_PT.UpdateTestResult(TestResult.FAIL);
                    qiPhase_PT.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qiPhase_PT);
                }
            }
            catch (Exception ex)
            {
                // The exception text is logged with the test id; results added earlier stay in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.RELEASE, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return boolRetVal;
        }
        
        /// <summary>
        /// Lists the tester message at position 1 and the DSR at position 2, with text for when
        /// each is seen or still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Expectation is to repeatedly receive DSR/POLL packets until disconnect.
            List<StatusMessageElement> expectedlist = new List<StatusMessageElement>();
            StatusMessageElement tester = new StatusMessageElement(MsgType.TESTER_MSG, false, 1, MsgDecodedEnum.NONE);
            tester.strReceivedExpData = "Tester establishes Communication with BSUT.";
            tester.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            expectedlist.Add(tester);
            StatusMessageElement packTX = new StatusMessageElement(MsgType.DataStreamResponse, false, 2, MsgDecodedEnum.NONE);
            packTX.strReceivedExpData = "Tester sent DSR/poll data packet.";
            packTX.strNotreceivedExpData = "Tester yet to send DSR/poll data packet, please adjust the coil!";
            expectedlist.Add(packTX);
            // The list is wrapped with a count of 2.
            return new StatusMessage(expectedlist, 2);
        }
    }
}
