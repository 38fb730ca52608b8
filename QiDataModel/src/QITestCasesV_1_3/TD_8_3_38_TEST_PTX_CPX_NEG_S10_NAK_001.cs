/*
 * Runs and judges one Qi compliance case against an HPP coil. ExecuteTestcase drives the tester
 * through start, operating point, load step and a message wait, then stores the captured traffic
 * as a QIvalidationhelper. The parameterless ValidateTest hands the first stored helper to the
 * two-argument overload. That overload picks a power transfer phase, finds a control error packet
 * whose source type element is 0, checks that its count element decodes to 3, and checks that the
 * extended power change response to it is a NAK. ExecuteTestcase has to run before ValidateTest,
 * or validation finds no helper.
 */
using System;
using System.Collections.Generic;

using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test Case ID - 8.3.38
    /// References: WPC_Qi_CPP_Test_Spec_v1.3.3, section - 8.3.3.2
    /// Purpose: To verify that BSUT correctly processes a control error Packet with parameter field other than zero after successful negotiation of extended power phase.
    /// </summary>
    
    class TD_8_3_38_TEST_PTX_CPX_NEG_S10_NAK_001 : QITestCases.iTestCase
    {
        /// <summary>
        /// Supplies TestId, the m_IsSelected flag and the result object that both execution and
        /// validation use. The constructor leaves it null, so it must be assigned before
        /// ExecuteTestcase or ValidateTest is called.
        /// </summary>
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        /// <summary>
        /// Tester connection taken from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor.
        /// Its objhelper does every phase and message lookup during validation.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            set { m_ObjComm = value; }
            get { return m_ObjComm; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one helper per run of a selected case. It stays empty when the case was not
        /// selected, and ValidateTest reports that as Err_MessageMissing.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set { _qivalidation = value; }
            get { return _qivalidation; }
        }

        /// <summary>
        /// The list is created here so that ValidateTest can read Count without a null check, even
        /// if ExecuteTestcase never ran.
        /// </summary>
        public TD_8_3_38_TEST_PTX_CPX_NEG_S10_NAK_001()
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
            // The service is started before the selection check and stopped after it in every
            // case, so an unselected case still opens and closes the service but captures no
            // messages.
            ObjComm.Start_Service(testCase.TestId, null, false,95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts case number 38 on the tester with the HPP coil and section A26; the
                // remaining arguments are fixed values.
                ObjComm.StartTestCase_V_1_3(38, (CoilType)Coil.CoilSelected.HPP, SectionID.SECTION_A26, false, true, null, false, -1, true, 0, false, false, -1);
                // The operating-point interaction names the LPP coil, while the load step and the
                // stored helper use HPP. WaitFor(500) separates the two interactions.
                ObjComm.Pol_UserInteractions(TestAction.OPERATING_POINT, (CoilType)Coil.CoilSelected.LPP,true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LOAD_STEP, (CoilType)Coil.CoilSelected.HPP, true);
                // Waits on the status list built by AddStatusMsgs before Getupdatedmsgs is read,
                // so the helper is built from messages captured after the load step.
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
            // In manual mode nothing is validated or recorded, and false is returned.
            if (!ModuleHelper.IsManualMode)            
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is validated, even if ExecuteTestcase added more than
                    // one.
                    bReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-steps have been added, the result object's own TestResult is
                    // passed back through UpdateTestResult.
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
        ///             8.3.3.2. TD_8_3_38
        /// </reference>
        /// <returns>bool - Returns true, if the test is able to start the test case validation successfully, else returns false.</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            try
            {
                QITestResult qITshake1 = new QITestResult("TD_8_3_38 : Verify Negotiation Phase", 1);
                QITestResult qITshake2 = new QITestResult("TD_8_3_38 : Verify Response of SRQ/en data packet", 2);
                QIPhaseControl objphasectrl2 = null;
                // Looks for a negotiation phase in the captured phases. When one is found, the
                // power transfer phase to inspect is resolved from that phase's index with
                // GetPreviousQIPhase.
                QIPhaseControl phasectrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, QIDefinitions.qidefinitions.QI_D_CommProtocol_Definition.COMM_TYPE_DEF_IDEN_POS);
                if (phasectrl != null)
                    objphasectrl2 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, phasectrl.index);
                else
                {
                    // With no negotiation phase, falls back to a power transfer phase that holds a
                    // control error packet whose count element is 3. The search runs first with
                    // the last argument true and, if that returns null, again with false.
                    QIPhaseControl specificphase = null;
                    specificphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, 3, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR_CNT_IDX, true);
                    if (specificphase == null)
                        specificphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, 3, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR_CNT_IDX, false);
                    objphasectrl2 = specificphase;
                }
                // A null phase ends validation with only step 1 recorded, as Err_MessageMissing.
                if (objphasectrl2 != null)
                {
                    qITshake1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITshake1);
                    // Takes the control error packet in the chosen phase whose source type element
                    // is 0. Its count element is decoded next for the parameter check.
                    QIMsg srqmsg = ObjComm.objhelper.GetExpectedQIMessage(objphasectrl2.qIMsgs, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_CTRL_ERR_SRC_TYPE_IDX, 0);
                    QIMsgElement cntmsgElement = null;
                    if (srqmsg != null)
                        cntmsgElement = ObjComm.objhelper.GetQIdecodedElement(srqmsg.iMsgElements, QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR_CNT_IDX);
                    if (cntmsgElement != null)
                    {
                        // Step 2 passes the parameter check only when the decoded count is exactly
                        // 3. For example, a decoded value of 0 sets FAIL.
                        if (cntmsgElement.DecodedVal == 3)
                        {
                            qITshake2.UpdateTestResult(TestResult.PASS);                            
                        }
                        else
                            qITshake2.UpdateTestResult(TestResult.FAIL);
                        qITshake2.UpdateTestDesc("Tester sent SRQ/en Parameter value is " + cntmsgElement.ParamValue.ToString() + " observed at " + ModuleHelper.FormatTime(srqmsg.dStartTime, Units.uSEC), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(qITshake2, srqmsg.GlobalPktIndex, srqmsg.dStartTime, srqmsg.dStopTime);

                    }
                    // The response check runs whenever the packet exists, even when its count
                    // element could not be decoded. It calls UpdateTestResult on step 2 again,
                    // with the NAK outcome.
                    if (srqmsg != null)
                    {
                        // Searches the full captured message list, not only the chosen phase, for
                        // the extended power change response tied to srqmsg. Only a NAK response
                        // is recorded as PASS.
                        QIMsg BPmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srqmsg, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_EXT_POWER_CHANGE);
                        if (BPmsg != null)
                        {
                            if (BPmsg.msgType == MsgType.NAK)
                                qITshake2.UpdateTestResult(TestResult.PASS);
                            else
                                qITshake2.UpdateTestResult(TestResult.FAIL);
                            qITshake2.UpdateTestDesc("Logged response for SRQ/en data packet is " + BPmsg.msgType.ToString(), -1);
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
                }
                else
                {
                    qITshake1.UpdateTestResult(TestResult.Err_MessageMissing);
                    qITshake1.UpdateTestDesc("Could not find SRQ/en with parameter set to 3", -1);
                    qITest.AddTest(qITshake1);
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed. Steps already added to
                // qITest stay recorded, and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + " --> ValidateTest()" + ex?.ToString());
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Builds the one-entry status list that waitforvalidMsgs watches: a control error packet
        /// paired with the extended power change message, plus the operator texts for when it has
        /// or has not been seen yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMessages = new List<StatusMessageElement>();
            StatusMessageElement _StatusMessage;
            _StatusMessage = new StatusMessageElement(QIDefinitions.qidefinitions.QI_D_Common_Module_Definition.COMMON_MESG_DEF_CTRL_ERR, false, 1, QIDefinitions.qidefinitions.QI_D_PowerTransfer_Module_Definition.PT_MESG_DEF_EXT_POWER_CHANGE);
            _StatusMessage.strReceivedExpData = "Tester sent SRQ/en data packet.";
            _StatusMessage.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            _StatusMessages.Add(_StatusMessage);

            return new StatusMessage(_StatusMessages, 1);
        }
    }
}
