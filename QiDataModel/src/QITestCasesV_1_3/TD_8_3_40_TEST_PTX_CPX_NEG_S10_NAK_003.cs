/*
 * Runs and judges a Qi compliance case that looks at two control error packets in a power transfer
 * phase. One has source type element 0 and is called SRQ/en in the texts; the other has value 2
 * and is called SRQ/rpr. ExecuteTestcase drives the tester for case number 40 and stores the
 * captured traffic as a QIvalidationhelper, waiting on a two-entry status list. ValidateTest
 * passes step 2 when the response to the source type 0 packet is a NAK. It passes step 3 only when
 * no source type 2 packet is found in the phase.
 */
using System;
using System.Collections.Generic;

using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test Case ID - 8.3.40
    /// References: WPC_Qi_CPP_Test_Spec_v1.3.3, section - 8.3.3.4
    /// Purpose: To verify that the BSUT correctly processes an invalid request After successful negotiation of extended power phase.
    /// </summary>
    
    class TD_8_3_40_TEST_PTX_CPX_NEG_S10_NAK_003 : QITestCases.iTestCase
    {
        /// <summary>
        /// Provides TestId, m_IsSelected and the result object. It starts null, so it must be
        /// assigned before execution or validation.
        /// </summary>
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        /// <summary>
        /// Tester connection from GetTesterCommCfgObject. Its objhelper does all the lookups in
        /// ValidateTest.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            set { m_ObjComm = value; }
            get { return m_ObjComm; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase only for a selected case; an empty list makes ValidateTest
        /// record Err_MessageMissing.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set { _qivalidation = value; }
            get { return _qivalidation; }
        }

        /// <summary>
        /// The list is created here so ValidateTest can test Count without a null check.
        /// </summary>
        public TD_8_3_40_TEST_PTX_CPX_NEG_S10_NAK_003()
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
            // The service start and stop surround the selection check, so both run even for an
            // unselected case.
            ObjComm.Start_Service(testCase.TestId, null, false,95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts case number 40 with the HPP coil and section A26; the other arguments are
                // fixed.
                ObjComm.StartTestCase_V_1_3(40, (CoilType)Coil.CoilSelected.HPP, SectionID.SECTION_A26, false, true, null, false, -1, true, 0, false, false, -1);
                // The operating point uses the LPP coil and the load step HPP, with WaitFor(500)
                // between them.
                ObjComm.Pol_UserInteractions(TestAction.OPERATING_POINT, (CoilType)Coil.CoilSelected.LPP,true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LOAD_STEP, (CoilType)Coil.CoilSelected.HPP, true);
                // Waits on both status entries from AddStatusMsgs before the updated messages are
                // captured into a helper.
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
            // Manual mode returns false without recording any result.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is validated. The result object's TestResult is then
                    // passed back through UpdateTestResult.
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
        ///             8.3.3.4. TD_8_3_40
        /// </reference>
        /// <returns>bool - Returns true, if the test is able to start the test case validation successfully, else returns false.</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            try
            {
                QITestResult qITshake1 = new QITestResult("TD_8_3_40 : Verify Negotiation Phase", 1);
                QITestResult qITshake2 = new QITestResult("TD_8_3_40 : Verify Response of SRQ/en data packet", 2);
                QITestResult qITshake3 = new QITestResult("TD_8_3_40 : Verify SRQ_rpr data packet", 3);
                QIPhaseControl objphasectrl2 = null;
                // A negotiation phase, when present, selects the power transfer phase by index
                // through GetPreviousQIPhase.
                QIPhaseControl phasectrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, QIDefinitions.qidefinitions.QI_D_CommProtocol_Definition.COMM_TYPE_DEF_IDEN_POS);
                if (phasectrl != null)
                    objphasectrl2 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, phasectrl.index);
                else
                {
                    // Without a negotiation phase, a power transfer phase holding a control error
                    // packet whose source type element is 0 is used. The search is retried with
                    // the last argument false if the true search returns null.
                    QIPhaseControl specificphase = null;
                    specificphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, 0, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, true);
                    if (specificphase == null)
                        specificphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, 0, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, false);
                    objphasectrl2 = specificphase;
                }
                // A null phase records only step 1, as Err_MessageMissing.
                if (objphasectrl2 != null)
                {
                    qITshake1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    qITest.AddTest(qITshake1);
                    // Both packets are taken from the same phase: srqmsg has source type 2, and
                    // validsrqmsg has source type 0.
                    QIMsg srqmsg = ObjComm.objhelper.GetExpectedQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 2);
                    QIMsg validsrqmsg = ObjComm.objhelper.GetExpectedQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 0);
                    if(validsrqmsg!=null)
                    {
                        // Searches the full message list for the extended power change response
                        // tied to the source type 0 packet; only NAK gives PASS.
                        QIMsg BPmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, validsrqmsg, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_EXT_POWER_CHANGE);
                        if (BPmsg != null)
                        {
                            if (BPmsg.msgType == MsgType.NAK)
                                qITshake2.UpdateTestResult(TestResult.PASS);
                            else
                                qITshake2.UpdateTestResult(TestResult.FAIL);
                            qITshake2.UpdateTestDesc("Logged response for SRQ/en data packet is " + BPmsg.msgType.ToString(), -1);
                            // Unlike step 3, step 2's index and timing are mapped to the response
                            // message, not to the request.
                            ModuleHelper.Map_TestResult_Index_Timing(qITshake2, BPmsg.GlobalPktIndex, BPmsg.dStartTime, BPmsg.dStopTime);
                        }
                        else
                        {
                            qITshake2.UpdateTestResult(TestResult.Err_MessageMissing);
                            qITshake2.UpdateTestDesc("No response is detected for SRQ/en data packet, Verify the set and rerun.", -1);
                        }
                    }
                    else
                    {
                        qITshake2.UpdateTestResult(TestResult.Err_MessageMissing);
                        qITshake2.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun.", -1);
                    }
                    qITest.AddTest(qITshake2);
                    // Step 3 is inverted compared with the other lookups.
                    if (srqmsg != null)
                    {
                        qITshake3.UpdateTestDesc("Tester sent SRQ/rpr packet at " + ModuleHelper.FormatTime(srqmsg.dStartTime, Units.uSEC), -1);
                        // A source type 2 packet found in the phase is recorded as
                        // Err_MessageMissing, with its start time and packet index mapped; when
                        // none is found, step 3 is PASS.
                        qITshake3.UpdateTestResult(AppFrameWork.TestResult.Err_MessageMissing);
                        ModuleHelper.Map_TestResult_Index_Timing(qITshake3, srqmsg.GlobalPktIndex, srqmsg.dStartTime, srqmsg.dStopTime);
                    }
                    else
                    {
                        qITshake3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        qITshake3.UpdateTestDesc("Tester haven't sent SRQ_rpr data packet.", -1);
                    }
                    qITest.AddTest(qITshake3);
                }
                else
                {
                    qITshake1.UpdateTestResult(TestResult.Err_MessageMissing);
                    qITshake1.UpdateTestDesc("Could not find SRQ/en packet", -1);
                    qITest.AddTest(qITshake1);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed; steps added before the
                // exception stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + ex?.ToString());
            }

            return functionReturnValue;
        }


        /// <summary>
        /// Builds a two-entry status list for waitforvalidMsgs. Both entries watch control error
        /// packets, one keyed to the value index and one to the count index, each with its own
        /// operator texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMessages = new List<StatusMessageElement>();
            StatusMessageElement _StatusMessage;
            _StatusMessage = new StatusMessageElement(QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, false, 1, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR_VAL_IDX);
            _StatusMessage.strReceivedExpData = "Tester sent SRQ/rpr data packet.";
            _StatusMessage.strNotreceivedExpData = "Tester havent sent SRQ/rpr data packet";
            _StatusMessages.Add(_StatusMessage);
            _StatusMessage = new StatusMessageElement(QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, false, 1, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR_CNT_IDX);
            _StatusMessage.strReceivedExpData = "Tester sent SRQ/en data packet.";
            _StatusMessage.strNotreceivedExpData = "Tester havent sent SRQ/en data packet";
            _StatusMessages.Add(_StatusMessage);

            return new StatusMessage(_StatusMessages, 1);
        }
    }
}
