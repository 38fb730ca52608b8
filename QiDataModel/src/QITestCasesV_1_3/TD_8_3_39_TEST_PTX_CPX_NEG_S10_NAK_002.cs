/*
 * Runs and judges a Qi compliance case that checks a chain of six control error packets sent by
 * the tester and the NAK response to the last one. ExecuteTestcase drives the tester through
 * start, operating point, load step and message wait for case number 39, then stores the captured
 * traffic as a QIvalidationhelper. The two-argument ValidateTest picks a power transfer phase and
 * walks the packets in a fixed order of source type element values: 3, 1, 5, 4, 2 and 0. Each
 * search is anchored at the previous packet's iMsgInd. Four sub-steps are recorded: the phase, the
 * sequence, per-packet content, and the extended power change response to the final packet.
 */
using System;
using System.Collections.Generic;

using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test Case ID - 8.3.39
    /// References: WPC_Qi_CPP_Test_Spec_v1.3.3, section - 8.3.3.3
    /// Purpose: To verify that BSUT correctly process all control error requests with invalid source types after successful negotiation of extended power phase.
    /// </summary>
    
    class TD_8_3_39_TEST_PTX_CPX_NEG_S10_NAK_002 : QITestCases.iTestCase
    {
        /// <summary>
        /// Supplies TestId, m_IsSelected and the result object. The constructor leaves it null, so
        /// it must be set before ExecuteTestcase or ValidateTest runs.
        /// </summary>
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        /// <summary>
        /// Tester connection from GetTesterCommCfgObject. Validation depends on its objhelper for
        /// every phase, packet and response lookup.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            set { m_ObjComm = value; }
            get { return m_ObjComm; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry per run of a selected case. ValidateTest reads only index 0 and treats an
        /// empty list as missing messages.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set { _qivalidation = value; }
            get { return _qivalidation; }
        }

        /// <summary>
        /// Creating the list here lets ValidateTest check Count even when no execution happened.
        /// </summary>
        public TD_8_3_39_TEST_PTX_CPX_NEG_S10_NAK_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Implements the interface iTestCase.ExecuteTest
        /// </summary>
        /// <returns>bool - Returns true, if the test is able to start the test case execution successfully, else returns false.</returns>
        public bool ExecuteTestcase()
        {
            bool bSuccess = false;
            // Start_Service and Stop_Service bracket the selection check, so they run whether or
            // not the case is selected.
            ObjComm.Start_Service(testCase.TestId, null, false,95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts case number 39 with the HPP coil and section A26; the other arguments are
                // fixed values.
                ObjComm.StartTestCase_V_1_3(39, (CoilType)Coil.CoilSelected.HPP, SectionID.SECTION_A26, false, true, null, false, -1, true, 0, false, false, -1);
                // The operating point is set with the LPP coil and the load step with HPP, 500
                // apart by WaitFor.
                ObjComm.Pol_UserInteractions(TestAction.OPERATING_POINT, (CoilType)Coil.CoilSelected.LPP,true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LOAD_STEP, (CoilType)Coil.CoilSelected.HPP, true);
                // Waits on the status list from AddStatusMsgs before reading the updated messages
                // into a helper tagged with the HPP coil.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount,AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, (CoilType)Coil.CoilSelected.HPP));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return bSuccess;
        }

        /// <summary>
        /// Implementation of interface iTestCase.ValidateTest
        /// </summary> 
        /// <returns>bool - Returns true, if the test is able to start the test case validation successfully, else returns false.</returns>
        public bool ValidateTest()
        {
            bool bReturn = false;
            // Manual mode skips validation entirely: nothing is recorded and false is returned.
            if (!ModuleHelper.IsManualMode)            
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only the first helper. Afterwards the result object's TestResult
                    // is passed back through UpdateTestResult.
                    bReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.Err_MessageMissing);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Implementation of interface iTestCase.ValidateTest
        /// </summary>
        /// <param name="qITest">QITestResult</param>
        /// <param name="qIvalidationhelper">QIvalidationhelper</param>
        /// <reference> 1.Acceptance Criteria
        ///             8.3.3.3. TD_8_3_39
        /// </reference>
        /// <returns>bool - Returns true, if the test is able to start the test case validation successfully, else returns false.</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            try
            {
                QITestResult qITshake1 = new QITestResult("TD_8_3_39 : Verify Negotiation phase", 1);
                QITestResult qITshake2 = new QITestResult("TD_8_3_39 : Verify Inserted Packet sequence", 2);
                QITestResult qITshake3 = new QITestResult("TD_8_3_39 : Validate Inserted Packets ", 3);
                QITestResult qITshake4 = new QITestResult("TD_8_3_39 : Verify the response of SRQ/en", 4);
                QIPhaseControl objphasectrl2 = null;
                // A negotiation phase, if found, fixes the power transfer phase by index through
                // GetPreviousQIPhase. Otherwise the fallback below is used.
                QIPhaseControl phasectrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, QIDefinitions.qidefinitions.QI_D_CommProtocol_Definition.COMM_TYPE_DEF_IDEN_POS);
                if (phasectrl != null)
                    objphasectrl2 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, phasectrl.index);
                else
                {
                    // Fallback: a power transfer phase containing a control error packet whose
                    // source type element is 0. The search is tried with the last argument true
                    // and then false.
                    QIPhaseControl specificphase = null;
                    specificphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, 0, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, true);
                    if (specificphase == null)
                        specificphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, 0, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, false);
                    objphasectrl2 = specificphase;
                }
                // Without a phase, only step 1 is recorded, and steps 2 to 4 are never added.
                if (objphasectrl2 != null)
                {
                    qITshake1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITshake1);
                    List<QIMsg> iCallPktCntResponse = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR);
                    QIMsg ptFsk = null;
                    QIMsg ptGp = null;
                    QIMsg ptRep = null;
                    QIMsg ptRp = null;
                    QIMsg ptRpr = null;
                    QIMsg ptEn = null;
                    // The chain starts at the first control error packet whose source type element
                    // is 3, which the step 2 text calls SRQ/fsk.
                    ptFsk = ObjComm.objhelper.GetExpectedQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 3);
                    // Also requires the found message's msgType to equal the control error
                    // definition before step 2 is marked PASS.
                    if (ptFsk != null && ptFsk.msgType == QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR)
                    {
                        qITshake2.UpdateTestResult(TestResult.PASS);
                        qITshake2.UpdateTestDesc("Tester sent SRQ/fsk at " + ModuleHelper.FormatTime(ptFsk.dStartTime, Units.uSEC), -1);
                        // Hands step 3's result object and the packet to VerifySpecificRequest
                        // together with that packet's expected values. The gp, rep, rp and en
                        // packets are checked the same way, each with its own set of values.
                        ObjComm.objhelper.VerifySpecificRequest(qITshake3, ptFsk, 3, -1, 0, 0);
                        ModuleHelper.Map_TestResult_Index_Timing(qITshake2, ptFsk.GlobalPktIndex, ptFsk.dStartTime, ptFsk.dStopTime);
                        ModuleHelper.Map_TestResult_Index_Timing(qITshake3, ptFsk.GlobalPktIndex, ptFsk.dStartTime, ptFsk.dStopTime);
                        // Each next packet is looked up with GetExpectedLastQIMessage using the
                        // previous packet's iMsgInd, so every lookup depends on the one before
                        // succeeding. Here source type 1 follows the fsk packet.
                        ptGp = ObjComm.objhelper.GetExpectedLastQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 1, ptFsk.iMsgInd);
                        if (ptGp != null)
                        {
                            qITshake2.UpdateTestDesc("Tester sent SRQ/gp at " + ModuleHelper.FormatTime(ptGp.dStartTime, Units.uSEC), -1);
                            ObjComm.objhelper.VerifySpecificRequest(qITshake3, ptGp, 1, -1, 10, -1);
                            // Source type 5, reported as SRQ/rep, is searched from the gp packet's
                            // index.
                            ptRep = ObjComm.objhelper.GetExpectedLastQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 5, ptGp.iMsgInd);
                            if (ptRep != null)
                            {
                                qITshake2.UpdateTestDesc("Tester sent SRQ/rep at " + ModuleHelper.FormatTime(ptRep.dStartTime, Units.uSEC), -1);
                                ObjComm.objhelper.VerifySpecificRequest(qITshake3, ptRep, 5, -1, 62, -1);
                                // Source type 4, reported as SRQ/rp, is searched from the rep
                                // packet's index.
                                ptRp = ObjComm.objhelper.GetExpectedLastQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 4, ptRep.iMsgInd);
                                if (ptRp != null)
                                {
                                    qITshake2.UpdateTestDesc("Tester sent SRQ/rp at " + ModuleHelper.FormatTime(ptRp.dStartTime, Units.uSEC), -1);
                                    ObjComm.objhelper.VerifySpecificRequest(qITshake3, ptRp, 4, -1, 10, -1);
                                    // Source type 2, reported as SRQ/rpr, is searched from the rp
                                    // packet's index. Only its timestamp goes into step 2, and no
                                    // VerifySpecificRequest call is made for it.
                                    ptRpr = ObjComm.objhelper.GetExpectedLastQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 2, ptRp.iMsgInd);
                                    if(ptRpr!=null)
                                    {
                                        qITshake2.UpdateTestDesc("Tester sent SRQ/rpr at " + ModuleHelper.FormatTime(ptRpr.dStartTime, Units.uSEC), -1);
                                        // The final packet, source type 0 and reported as SRQ/en,
                                        // is searched from the rpr packet's index. Only when it is
                                        // found does step 2 get the full-sequence text.
                                        ptEn = ObjComm.objhelper.GetExpectedLastQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 0, ptRpr.iMsgInd);
                                        if (ptEn != null)
                                        {
                                            qITshake2.UpdateTestDesc("Tester sent SRQ/en at " + ModuleHelper.FormatTime(ptEn.dStartTime, Units.uSEC), -1);
                                            qITshake2.UpdateTestDesc("Tester sent expected packet sequence i.e, SRQ/fsk SRQ/gp SRQ/rep SRQ/rp SRQ/rpr SRQ/en ",-1);
                                            ObjComm.objhelper.VerifySpecificRequest(qITshake3, ptEn, 0, 1, -1, -1);
                                        }
                                        else
                                        {
                                            // Each else branch marks step 3 as Err_MessageMissing
                                            // and names the first packet in the order that could
                                            // not be found; the later packets are not searched.
                                            qITshake3.UpdateTestResult(TestResult.Err_MessageMissing);
                                            qITshake3.UpdateTestDesc("Tester unable to send SRQ/en, Verify the setup and rerun", -1);
                                        }
                                    }
                                    else
                                    {
                                        qITshake3.UpdateTestResult(TestResult.Err_MessageMissing);
                                        qITshake3.UpdateTestDesc("Tester unable to send SRQ/rpr, Verify the setup and rerun", -1);
                                    }
                                }
                                else
                                {
                                    qITshake3.UpdateTestResult(TestResult.Err_MessageMissing);
                                    qITshake3.UpdateTestDesc("Tester unable to send SRQ/rp, Verify the setup and rerun", -1);
                                }

                            }
                            else
                            {
                                qITshake3.UpdateTestResult(TestResult.Err_MessageMissing);
                                qITshake3.UpdateTestDesc("Tester unable to send SRQ/rep, Verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            qITshake3.UpdateTestResult(TestResult.Err_MessageMissing);
                            qITshake3.UpdateTestDesc("Tester unable to send SRQ/gp, Verify the setup and rerun", -1);
                        }
                    }
                    else
                    {
                        qITshake3.UpdateTestResult(TestResult.Err_MessageMissing);
                        qITshake3.UpdateTestDesc("Tester unable to send SRQ/fsk, Verify the setup and rerun", -1);
                    }
                    // Steps 2 and 3 are added whatever happened in the chain, so a partial
                    // sequence still shows how far the tester got.
                    qITest.AddTest(qITshake2);
                    qITest.AddTest(qITshake3);
                    // The response check needs the final source type 0 packet. Without it, step 4
                    // is recorded as Err_MessageMissing.
                    if (ptEn != null)
                    {
                        // Looks up the extended power change response to ptEn across the full
                        // captured message list; only NAK passes.
                        QIMsg BPmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, ptEn, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_EXT_POWER_CHANGE);
                        if (BPmsg != null)
                        {
                            if (BPmsg.msgType == MsgType.NAK)
                                qITshake4.UpdateTestResult(TestResult.PASS);
                            else
                                qITshake4.UpdateTestResult(TestResult.FAIL);
                            qITshake4.UpdateTestDesc("Response obtained for SRQ/en data packet is " + BPmsg.msgType.ToString(), -1);
                        }
                        else
                        {
                            qITshake4.UpdateTestResult(TestResult.Err_MessageMissing);
                            qITshake4.UpdateTestDesc("No Response obtained for SRQ/en data packet", -1);
                        }
                        // Step 4 timing is mapped to the SRQ/en request, not to the response, and
                        // is set whether or not a response was found.
                        ModuleHelper.Map_TestResult_Index_Timing(qITshake4, ptEn.GlobalPktIndex, ptEn.dStartTime, ptEn.dStopTime);
                    }
                    else
                    {
                        qITshake4.UpdateTestDesc("Tester unable to send SRQ/en packet, Verify the setup and rerun", -1);
                        qITshake4.UpdateTestResult(TestResult.Err_MessageMissing);
                    }
                    qITest.AddTest(qITshake4);

                }
                else
                {
                    // Reached when neither the negotiation route nor the fallback produced a power
                    // transfer phase.
                    qITshake1.UpdateTestResult(TestResult.Err_MessageMissing);
                    qITshake1.UpdateTestDesc("BSUT couldnot enter into negotiation phase with SRQ/en packet, Verify the setup and rerun", -1);
                    qITest.AddTest(qITshake1);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed, leaving any steps already
                // added in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + ex?.ToString());
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Builds the single status entry that waitforvalidMsgs watches for this case: control
        /// error paired with extended power change, with the operator prompts for the SRQ sequence.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMessages = new List<StatusMessageElement>();
            StatusMessageElement _StatusMessage;
            _StatusMessage = new StatusMessageElement(QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, false, 1, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_EXT_POWER_CHANGE);
            _StatusMessage.strReceivedExpData = "Tester sent sequence of SRQ data packets.";
            _StatusMessage.strNotreceivedExpData = "Tester yet to send sequence of SRQ packets, please adjust the coil!";
            _StatusMessages.Add(_StatusMessage);

            return new StatusMessage(_StatusMessages, 1);
        }
    }
}
