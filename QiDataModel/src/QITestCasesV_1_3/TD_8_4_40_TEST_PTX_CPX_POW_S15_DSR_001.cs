/*
 * Runs and judges one tester scenario: the tester loops a fixed packet, and the capture is checked
 * for DSR/Poll packets with payload 51 and the messages that answer them. ExecuteTestcase arms the
 * looped packet and starts the session on the first PTx coil. It then prompts the operator to
 * adjust and remove the coil, waits on the expectations from AddStatusMsgs, and stores the capture
 * in qIvalidationhelpers. ValidateTest reads the first stored capture and finds the power transfer
 * phase. Inside that phase it checks the first DSR's placement after a CED, the spacing between
 * DSRs, and the reply types for the first five DSRs. Captures pass between the two methods only
 * through qIvalidationhelpers, so execution must come first.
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
    /// Both ExecuteTestcase and ValidateTest read testCase directly, so the test manager must set
    /// it first.
    /// </summary>
    class TD_8_4_40_TEST_PTX_CPX_POW_S15_DSR_001 : iTestCase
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
        /// Always overwritten in the constructor by GetTesterCommCfgObject.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        // Test case part of the TestManager, Parent Class
        TestCaseDetails testObj = null;
        /// <summary>
        /// Starts empty, so an unselected run leaves Count at zero, and ValidateTest then records
        /// the capture failure.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_40_TEST_PTX_CPX_POW_S15_DSR_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool boolRetVal = false;
            // The service is started for this test id and stopped again at the end of the method,
            // selected or not.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region Set Common Tester message to DSR/Poll packet
                List<QiPacket> lstTesterMsg = new List<QiPacket>();
                // The single looped packet has fixed header values and a one-byte payload of 51.
                // The DSR lookup in ValidateTest asks for that same value 51.
                QiPacket pkt = new QiPacket(3, (byte)0, (byte)21);
                pkt.payload = new List<byte>() { (byte)51 };
                pkt.PreambleCount = 0;
                lstTesterMsg.Add(pkt);
                // The previous case is cleared and then the new loop is armed, both before the
                // session starts.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues._0, lstTesterMsg);
                #endregion
                #region Step 2 - Start Tx with PRU Coil Z1 and Wait For BSUT To Send SS0 PING,IDEN,CONF
                CoilType PTxType = CoilType.PTx_COIL1;
                // The coil type chosen here is also used in the removal prompt and stored with the
                // capture.
                ObjComm.StartTestCase_V_1_3(52, PTxType);
                #endregion
                #region Step 3 - Wait and Remove Coil From Charging Surface
                // The operator is asked to adjust the PRU coil, then after WaitFor(500) to remove
                // the PTx coil.
                ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.PRU_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, PTxType);
                #endregion
                #region Step 4 - Wait For Valid Messages
                // Blocks on the two expectations from AddStatusMsgs, passing 10, 180 and the
                // current iFWmsupdateCount.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The snapshot is tagged with NONE and the coil type; ValidateTest reads only the
                // first entry in this list.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, PTxType));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId);
            return boolRetVal;
        }
        public bool ValidateTest()
        {
            bool boolRetVal = false;
            // Manual mode skips all checks and returns false without touching the result.
            if(!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are written straight into the case's TestResultObject through
                    // the second overload.
                    boolRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else { testCase.TestResultObject.UpdateTestResult(TestResult.FAIL); testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run"); }
            }
            
            return boolRetVal;
        }
        /// <summary>
        /// Unlike the NEGO scenario, every message search here is limited to the messages of the
        /// power transfer phase. Results 1 to 3 are added to qITest as checks finish, and an
        /// exception only logs, leaving whatever was added before it.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolRetVal = false;
            try
            {
                #region Init 
                QITestResult qiPhase_PT = new QITestResult("TD_8_4_40 : Verify Power Transfer Phase", 1);
                QITestResult packetID = new QITestResult("TD_8_4_40 : Verify DSR/Poll packet", 2);
                QITestResult respID = new QITestResult("TD_8_4_40 : Verify Response of DSR/Poll packet", 3);
                // The power transfer phase is looked up with the extra arguments 0 and 10.
                QIPhaseControl qIPhase_PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);
                #endregion
                if (qIPhase_PT != null)
                {
                    qiPhase_PT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qiPhase_PT);
                    #region ID-Packet Validation
                    QIMsg qiiden = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_PT.qIMsgs, MsgType.CED, MsgDecodedEnum.CED);
                    // The DSR lookup uses DSR_POLL and the value 51, matching the payload looped
                    // by ExecuteTestcase.
                    QIMsg qimsg = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_PT.qIMsgs, MsgType.DataStreamResponse, MsgDecodedEnum.DSR_POLL, 51);
                    // A missing CED fails packetID with the RP/0 text even when a DSR exists,
                    // because the window is anchored on the CED.
                    if (qiiden != null)
                    {
                        if (qimsg != null)
                        {
                            // Both bounds are strict. With the CED at 40, a DSR starting at 43
                            // passes, while one starting at 41 or 45 fails.
                            if (((qimsg.dStartTime < qiiden.dStartTime + 5) && (qimsg.dStartTime > qiiden.dStartTime + 1)))
                                packetID.UpdateTestResult(TestResult.PASS);
                            else
                                packetID.UpdateTestResult(TestResult.FAIL);
                            packetID.UpdateTestDesc("DSR packet is observed at " + ModuleHelper.FormatTime(qimsg.dStartTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime(qiiden.dStartTime + 1, Units.MS) + "~" + ModuleHelper.FormatTime(qiiden.dStartTime + 5, Units.MS) + " ]");
                            // Links the sub-result to the DSR's global packet index and start and
                            // stop times.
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
                    // Collects every DataStreamResponse in the phase, whatever its payload, for
                    // the spacing and response checks.
                    List<QIMsg> Pwrtxqimsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase_PT.qIMsgs, MsgType.DataStreamResponse);
                    // packetID is passed to the consecutive timing check with 3000 and 2000 before
                    // it is added on the next line.
                    ObjComm.objhelper.ValidateConsecutivePacketTiming(packetID, Pwrtxqimsg, 3000, 2000);
                    #endregion
                    qITest.AddTest(packetID);
                    // Only the first five DSRs are checked even when more were collected.
                    if (Pwrtxqimsg.Count >= 5) // limiting to five responses for the DSR
                    {
                        for (int iD = 0; iD < 5; iD++)
                        {
                            // Each checked DSR gets its own new result, producing five separate
                            // response entries.
                            respID = new QITestResult("TD_8_4_40 : Verify Response of DSR/Poll packet", 3);
                            QIMsg qiresp = ObjComm.objhelper.GetQImessageResponse(qIPhase_PT.qIMsgs, Pwrtxqimsg[iD], MsgDecodedEnum.NONE);
                            if (qiresp != null)
                            {
                                // This is a deny list: EndPowerTransfer, NAK, ND and NEGO replies
                                // fail, and any other reply type passes.
                                if (qiresp?.msgType == MsgType.EndPowerTransfer || qiresp?.msgType == MsgType.NAK || qiresp?.msgType == MsgType.ND || qiresp?.msgType == MsgType.NEGO)
                                    respID.UpdateTestResult(TestResult.FAIL);
                                else
                                    respID.UpdateTestResult(TestResult.PASS);
                                respID.UpdateTestDesc("Response generated for DSR/Poll data packet is " + qiresp.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiresp.dStartTime, Units.MS));
                                ModuleHelper.Map_TestResult_Index_Timing(respID, qiresp.GlobalPktIndex, qiresp.dStartTime, qiresp.dStopTime);
                            }
                            else
                            {
                                respID.UpdateTestResult(TestResult.FAIL);
                                respID.UpdateTestDesc("No response is generated for DSR/Poll data packet at " + ModuleHelper.FormatTime(Pwrtxqimsg[iD].dStartTime, Units.MS));
                                // With no reply, the result is mapped to the DSR packet itself, so
                                // its position in the capture is still shown.
                                ModuleHelper.Map_TestResult_Index_Timing(respID, Pwrtxqimsg[iD].GlobalPktIndex, Pwrtxqimsg[iD].dStartTime, Pwrtxqimsg[iD].dStopTime);
                            }
                            qITest.AddTest(respID);
                        }
                    }
                    else
                    {
                        // With fewer than five DSRs, only this one failed result is added; for
                        // example, 4 DSRs give no per-packet entries.
                        respID.UpdateTestResult(TestResult.FAIL);
                        respID.UpdateTestDesc("Tester failed to send atleast 5 DSR/Poll data packets");
                        qITest.AddTest(respID);
                    }
                }
                else
                {
                    // With no power transfer phase, neither packetID nor respID is added, only
                    // this failure.
                    qiPhase_PT.UpdateTestResult(TestResult.FAIL);
                    qiPhase_PT.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qiPhase_PT);
                }
            }
            catch (Exception ex)
            {
                // Logs the test id, the method name and the exception text; the method still
                // returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.RELEASE, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return boolRetVal;
        }
        
        /// <summary>
        /// Gives waitforvalidMsgs a tester message at position 1 and a DSR at position 2, each with
        /// text for when it is seen or not seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Expectation is to repeatedly receive DSR/POLL until disconnect.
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
