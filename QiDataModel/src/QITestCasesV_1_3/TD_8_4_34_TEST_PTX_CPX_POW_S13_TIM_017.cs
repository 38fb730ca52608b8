/*
 * Runs one tester session that waits for an SRQ/en packet, then checks that the tester sent it
 * during negotiation and that the BSUT answered within the protocol response window.
 * ExecuteTestcase stores the capture in qIvalidationhelpers, and ValidateTest reads only the first
 * entry, marking the test FAIL when the list is empty. The overload finds the negotiation phase
 * and the SpecificRequest in it, measures the gap to its response, and records sub-results 2 and
 * 3. AddStatusMsgs supplies the packet the capture wait looks for.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;



namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_34_TEST_PTX_CPX_POW_S13_TIM_017 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one helper per selected run, and ValidateTest uses only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_34_TEST_PTX_CPX_POW_S13_TIM_017()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public bool ExecuteTestcase()
        {
            bool testCaseExecutionstatus = false;
            ObjComm.Start_Service(testCase.TestId);
            // If the test is not selected, the service is only started and stopped, so an
            // automatic ValidateTest reports FAIL for missing messages.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts the same test number and coil as the RP/2 case, but without
                // SetPotentialPowerVal.
                ObjComm.StartTestCase_V_1_3(52, CoilType.WPC_Adaptive_Power_Coil);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, CoilType.WPC_NormalFilling);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Press_ButtonA_Pulsate_TLED, CoilType.WPC_Adaptive_Power_Coil, true);
                // Blocks until the SpecificRequest described by AddStatusMsgs is seen, then the
                // messages are collected.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return testCaseExecutionstatus;
        }

        public bool ValidateTest()
        {
            bool bvalidationstatus = false;
            // In manual mode nothing is validated and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bvalidationstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bvalidationstatus;

        }
        /// <summary>
        /// Builds sub-result 2 (SRQ/en sent) and sub-result 3 (its response). Exceptions are logged
        /// and swallowed, so sub-results added before one stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testcaseexecutionstatus = false;
            try
            {
                QITestResult QITest_QI_Power_transfer = new QITestResult("TD_8_4_34 : Verify SRQ/en packet", 2);
                QITestResult QITest_QI_SRQ = new QITestResult("TD_8_4_34 : Verify Responses SRQ/en packets", 3);
                QIPhaseControl Negotiationphase = null;
                // When a power transfer phase with a ControlError is found, the negotiation phase
                // is the one preceding it by index. Otherwise a negotiation phase holding a
                // SpecificRequest with data 0 is searched for directly.
                QIPhaseControl Powertransferphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ControlError);
                if (Powertransferphase != null)
                    Negotiationphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.NegoTiations, Powertransferphase.index);
                else
                    Negotiationphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.NegoTiations, MsgType.SpecificRequest, 0, MsgDecodedEnum.enumData);
                if (Negotiationphase != null)
                {
                    // Picks the SpecificRequest whose decoded data is 0 from the negotiation
                    // phase's own messages.
                    QIMsg expectedpacket = ObjComm.objhelper.GetExpectedQIMessage(Negotiationphase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.enumData, 0);
                    if (expectedpacket != null)
                    {
                        QITest_QI_Power_transfer.UpdateTestResult(TestResult.PASS);
                        QITest_QI_Power_transfer.UpdateTestDesc("SRQ/en packet is observed at " + ModuleHelper.FormatTime(expectedpacket.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(QITest_QI_Power_transfer, expectedpacket.GlobalPktIndex, expectedpacket.dStartTime, expectedpacket.dStopTime);
                        double ActualTimeofresponse = 0;
                        // Supplies the inclusive t_Response_min and t_Response_max bounds used
                        // below.
                        QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
                        QIMsg Qi_response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, expectedpacket,MsgDecodedEnum.enuErrorCodes);
                        if (Qi_response != null)
                        {
                            // The response time runs from the end of the SRQ/en packet to the
                            // start of the reply. For example, a stop at 1.000 and a reply start
                            // at 1.006 give 0.006, which is PASS if inside the bounds and WARNING,
                            // not FAIL, if outside.
                            ActualTimeofresponse = Qi_response.dStartTime - expectedpacket.dStopTime;                         
                             if (ActualTimeofresponse <= qIProtocolTimeParams.t_Response_max && ActualTimeofresponse >= qIProtocolTimeParams.t_Response_min)
                                    QITest_QI_SRQ.UpdateTestResult(TestResult.PASS);
                                  else
                                    QITest_QI_SRQ.UpdateTestResult(TestResult.WARNING);

                            QITest_QI_SRQ.UpdateTestDesc("Measured T_response for SRQ/en packet is " + ModuleHelper.FormatTime(ActualTimeofresponse));
                            // This description uses the request's start time, not the response's.
                            QITest_QI_SRQ.UpdateTestDesc("Response observed for SRQ/en packet at " + ModuleHelper.FormatTime(expectedpacket.dStartTime) + " is " + Qi_response.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(QITest_QI_SRQ, Qi_response.GlobalPktIndex, Qi_response.dStartTime, Qi_response.dStopTime);
                        }
                        else
                        {
                            QITest_QI_SRQ.UpdateTestResult(TestResult.FAIL);
                            QITest_QI_SRQ.UpdateTestDesc("No response observed for SRQ/en packet at " + ModuleHelper.FormatTime(expectedpacket.dStartTime));
                        }
                        // Sub-result 3 is added only when an SRQ/en packet was found, and it is
                        // added before sub-result 2.
                        qITest.AddTest(QITest_QI_SRQ);

                    }
                    else
                    {
                        QITest_QI_Power_transfer.UpdateTestResult(TestResult.FAIL);
                        QITest_QI_Power_transfer.UpdateTestDesc("Tester unable to send SRQ/en packet.");
                    }
                    qITest.AddTest(QITest_QI_Power_transfer);
                }
                else
                {
                    // Without a negotiation phase only sub-result 2 is recorded, as FAIL, and no
                    // response check runs.
                    QITest_QI_Power_transfer.UpdateTestDesc("Tester unable to send SRQ/en packet.");
                    QITest_QI_Power_transfer.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QITest_QI_Power_transfer);
                }


            }
            catch (Exception exception)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exception);
            }


            return testcaseexecutionstatus;


        }

        /// <summary>
        /// Expects one SpecificRequest, decoded by NACK subtype, with the operator prompts for
        /// received and missing. The final 1 equals the number of elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement QiMsgd = new StatusMessageElement(MsgType.SpecificRequest, false, 1,MsgDecodedEnum.enuNACKsubTypeValue);
            QiMsgd.strReceivedExpData = "Tester sent SRQ/en data packet.";
            QiMsgd.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            statusMessageElements.Add(QiMsgd);
            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
