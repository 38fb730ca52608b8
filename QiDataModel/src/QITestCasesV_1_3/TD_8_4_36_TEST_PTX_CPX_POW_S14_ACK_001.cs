/*
 * Runs and judges one tester scenario: the tester loops a single fixed packet, and the captured
 * traffic is later checked for NEGO packets and the replies to them. ExecuteTestcase loads that
 * looped packet and starts the session on the first PTx coil. It then asks the operator to adjust
 * and remove the coil, waits for the expectations built by AddStatusMsgs, and stores the capture
 * in qIvalidationhelpers. ValidateTest reads the first stored capture and locates the power
 * transfer, renegotiation and detach phases. It records sub-results for the power transfer phase,
 * the timing of the NEGO packet after a CED, and the replies to the first five NEGO packets. The
 * two methods share state only through qIvalidationhelpers, so ExecuteTestcase has to run first.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The test manager has to assign testCase before either ExecuteTestcase or ValidateTest is
    /// called, because both dereference it without a null check.
    /// </summary>
    class TD_8_4_36_TEST_PTX_CPX_POW_S14_ACK_001 : iTestCase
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
        /// The constructor always replaces this null with the object from GetTesterCommCfgObject;
        /// the ObjComm setter can swap it afterwards.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        // Test case part of the TestManager, Parent Class
        TestCaseDetails testObj = null;
        /// <summary>
        /// Created empty in the constructor, so ExecuteTestcase can Add without a null check and
        /// ValidateTest can test Count.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_36_TEST_PTX_CPX_POW_S14_ACK_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool boolRetVal = false;
            // Start_Service is paired with the Stop_Service call at the end, which runs whether or
            // not the case is selected.
            ObjComm.Start_Service(testCase.TestId);
            // When the case is not selected, nothing is added to qIvalidationhelpers, so a later
            // automatic-mode ValidateTest records FAIL with the "could not capture" text.
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region Set Common Tester message to NEGO packet
                List<QiPacket> lstTesterMsg = new List<QiPacket>();
                // The packet is built from three fixed header values and a one-byte payload of 0,
                // with PreambleCount set to 0.
                QiPacket pkt = new QiPacket(3, (byte)0, (byte)9);
                pkt.payload = new List<byte>() { (byte)0 };
                pkt.PreambleCount = 0;
                lstTesterMsg.Add(pkt);
                // Clears the tester state and then arms the loop on the same tester object, in
                // that order.
                ObjComm.objTester.ClearPrevTestCase();
                // The loop is armed before StartTestCase_V_1_3, so the packet list is already in
                // place when the session starts.
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues._0, lstTesterMsg);
                #endregion
                #region Step 2 - Start Tx with PRU Coil Z1 and Wait For BSUT To Send SS0 PING,IDEN,CONF
                CoilType PTxType = CoilType.PTx_COIL1;
                // The same coil type is reused for the removal prompt and for the capture helper
                // below, so all three refer to one coil.
                ObjComm.StartTestCase_V_1_3(52, PTxType);
                #endregion
                #region Step 3 - Wait and Remove Coil From Charging Surface
                // The operator is first asked to adjust the PRU coil, and after WaitFor(500) is
                // asked to remove the PTx coil.
                ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.PRU_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, PTxType);
                #endregion
                #region Step 4 - Wait For Valid Messages
                // The wait is given 10, 180, the current iFWmsupdateCount and the two-element
                // expectation list from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the messages with Getupdatedmsgs and tags them with NONE and the coil
                // type. ValidateTest reads only index 0, so a capture from a repeated run is
                // appended but not validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, PTxType));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId);
            return boolRetVal;
        }
        /// <summary>
        /// In manual mode no result is written and the method returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool boolRetVal = false;
            if(!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated, and sub-results are added straight into
                    // the case's TestResultObject.
                    boolRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the TestResult value back through UpdateTestResult after all
                    // sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else { testCase.TestResultObject.UpdateTestResult(TestResult.FAIL); testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run"); }
            }
            return boolRetVal;
        }
        /// <summary>
        /// Builds three sub-results, numbered 1 to 3, and adds them to qITest as each check
        /// finishes. Every branch adds at least the power transfer result. Any exception is logged,
        /// and the sub-results added before it remain in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolRetVal = false;
            try{
                QITestResult qiPhase_PT = new QITestResult("TD_8_4_36 : Verify Power Transfer Phase", 1);
                QITestResult packetID = new QITestResult("TD_8_4_36 : Verify NEGO packet", 2);
                QITestResult respID = new QITestResult("TD_8_4_36 : Verify Response of NEGO packet", 3);
                // The power transfer phase is looked up with no extra arguments; every later
                // window starts at the first message of this phase.
                QIPhaseControl qIPhase_PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
                if (qIPhase_PT != null)
                {
                    qiPhase_PT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qiPhase_PT);
                    //Get Min-Packes from Power Transfer phase
                    List<QIMsg> qiMsgs_Rnd_1 = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime > qIPhase_PT.qIMsgs.First().dStartTime);
                    //use only first instance ; eventhough the phase is observed multiple times
                    QIPhaseControl qIPhase_Detach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, qIPhase_PT.index);
                    // When a detach phase is found, qiMsgs_Rnd_1 is narrowed to messages starting
                    // strictly after the power transfer start and strictly before the detach
                    // start.
                    if (qIPhase_Detach != null)
                        qiMsgs_Rnd_1 = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime > qIPhase_PT.qIMsgs.First().dStartTime &&
                                                                         x.dStartTime < qIPhase_Detach.qIMsgs.First().dStartTime);
                    #region Validate RE-NEGO phase
                    // The renegotiation phase is located with the power transfer phase index as an
                    // extra argument, in the same way as the detach phase above.
                    QIPhaseControl qIPhase_Nego = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Nego, qIPhase_PT.index);
                    if (qIPhase_Nego != null)
                    {
                        // Both the CED and the NEGO message are searched in the whole capture
                        // rather than only in the renegotiation phase.
                        QIMsg qiRenego_rn1 = ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs, MsgType.CED, MsgDecodedEnum.CED);
                        QIMsg qimsg_rn1 = ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs, MsgType.NEGO, MsgDecodedEnum.NEGO);
                        if (qimsg_rn1 != null)
                        {
                            if (qiRenego_rn1 != null && qimsg_rn1 != null)
                            {
                                // Both bounds are strict and share the units of dStartTime. For
                                // example, with the CED at 100, the NEGO passes only if it starts
                                // above 101 and below 105, so exactly 101 or 105 fails.
                                if (((qimsg_rn1.dStartTime < qiRenego_rn1.dStartTime + 5) && (qimsg_rn1.dStartTime > qiRenego_rn1.dStartTime + 1)))
                                    packetID.UpdateTestResult(TestResult.PASS);
                                else
                                    packetID.UpdateTestResult(TestResult.FAIL);
                                // The description prints the observed start together with the same
                                // CED+1 and CED+5 limits used in the check.
                                packetID.UpdateTestDesc("NEGO packet is observed at " + ModuleHelper.FormatTime(qimsg_rn1.dStartTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime(qiRenego_rn1.dStartTime + 1, Units.MS) + "~" + ModuleHelper.FormatTime(qiRenego_rn1.dStartTime + 5, Units.MS) + " ]");
                                // Links the sub-result to the NEGO packet's global index and its
                                // start and stop times.
                                ModuleHelper.Map_TestResult_Index_Timing(packetID, qimsg_rn1.GlobalPktIndex, qimsg_rn1.dStartTime, qimsg_rn1.dStopTime);
                            }
                        }
                        else
                        {
                            // With no NEGO found, packetID fails here but still goes on to the
                            // consecutive-timing check and is added below.
                            packetID.UpdateTestResult(TestResult.FAIL);
                            packetID.UpdateTestDesc("Tester unable to send NEGO packet .");
                        }
                        List<QIMsg> qiMsgs_RN1 = null;
                        // The detach that closes the window is searched relative to the
                        // renegotiation phase index.
                        QIPhaseControl qIPhase_Detach_Rn1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, qIPhase_Nego.index);
                        // This window is inclusive at both ends, unlike the one above. With the
                        // power transfer start at 200 and the detach start at 900, messages at
                        // exactly 200 and 900 are both kept.
                        if (qIPhase_Detach_Rn1 != null)
                            qiMsgs_RN1 = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qIPhase_PT.qIMsgs.First().dStartTime &&
                                                                          x.dStartTime <= qIPhase_Detach_Rn1.qIMsgs.First().dStartTime);
                        else
                            qiMsgs_RN1 = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qIPhase_PT.qIMsgs.First().dStartTime);
                        //Validate Consecutive NEGO Messages
                        List<QIMsg> Rn1qimsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiMsgs_RN1, MsgType.NEGO);
                        // packetID is handed to the consecutive timing check with 3000 and 2000
                        // before it is added to qITest on the next line.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(packetID, Rn1qimsg, 3000, 2000);
                        qITest.AddTest(packetID);
                        // The count includes every NEGO packet in the window, but only the first
                        // five are checked.
                        if (Rn1qimsg.Count >= 5) // limiting to five responses for the Renegotiation
                        {
                            for (int iD = 0; iD < 5; iD++)
                            {
                                // The response is looked up in the whole capture, not just in the
                                // window that produced the NEGO list.
                                QIMsg qimsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, Rn1qimsg[iD], MsgDecodedEnum.NONE);
                                // A fresh result is made for each packet, so five separate
                                // "Response of NEGO" entries are added.
                                respID = new QITestResult("TD_8_4_36 : Verify Response of NEGO packet", 3);
                                if (qimsg != null)
                                {
                                    // A reply passes only if it is another NEGO or an
                                    // EndPowerTransfer; any other message type fails.
                                    if (qimsg?.msgType == MsgType.NEGO || qimsg?.msgType == MsgType.EndPowerTransfer)
                                        respID.UpdateTestResult(TestResult.PASS);
                                    else
                                        respID.UpdateTestResult(TestResult.FAIL);
                                    respID.UpdateTestDesc("Response generated for NEGO data packet is " + qimsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(qimsg.dStartTime, Units.MS));
                                    ModuleHelper.Map_TestResult_Index_Timing(respID, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime);
                                }
                                else { respID.UpdateTestResult(TestResult.FAIL); respID.UpdateTestDesc("No response is generated for NEGO data packet at " + ModuleHelper.FormatTime(Rn1qimsg[iD].dStartTime, Units.MS)); }
                                qITest.AddTest(respID);
                            }
                        }
                        else
                        {
                            // With fewer than five NEGO packets, no per-packet checks run. For
                            // example, with 3 packets only this single failed result is added.
                            respID.UpdateTestResult(TestResult.FAIL);
                            respID.UpdateTestDesc("Tester unable to send atleast 5 NEGO packets.");
                            qITest.AddTest(respID);
                        }
                    }
                    else
                    {
                        // If no renegotiation phase is found, the failure is recorded on the power
                        // transfer result object, and no NEGO or response results are added.
                        qiPhase_PT.UpdateTestResult(TestResult.FAIL);
                        qiPhase_PT.UpdateTestDesc("BSUT could not enter into Renegotiation Phase.");
                        qITest.AddTest(qiPhase_PT);
                    }
                    #endregion
                }
                else
                {
                    qiPhase_PT.UpdateTestResult(TestResult.FAIL);
                    qiPhase_PT.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qiPhase_PT);
                }
            }
            catch(Exception ex)
            {
                // The log line is the test id, the method name and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.RELEASE, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return boolRetVal;
        }
        
        /// <summary>
        /// Builds the expectations that waitforvalidMsgs polls against, each with the text to use
        /// when the message is or is not seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Expectation is to repeatedly receive NEGO packets until disconnect.
            List<StatusMessageElement> expectedlist = new List<StatusMessageElement>();
            // The tester message element is built with false and position 1, and the NEGO element
            // below with position 2.
            StatusMessageElement tester = new StatusMessageElement(MsgType.TESTER_MSG, false, 1, MsgDecodedEnum.NONE);
            tester.strReceivedExpData = "Tester establishes Communication with BSUT.";
            tester.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            expectedlist.Add(tester);
            StatusMessageElement packTX = new StatusMessageElement(MsgType.NEGO, false, 2, MsgDecodedEnum.NONE);
            packTX.strReceivedExpData = "Tester sent NEGO data packet.";
            packTX.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            expectedlist.Add(packTX);
            // The list is wrapped with a count of 2.
            return new StatusMessage(expectedlist, 2);
        }
    }
}
